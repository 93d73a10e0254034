using System;
using System.Windows;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System.Collections.Generic;
using CalvaRo;

namespace Battery_Insider {
    /// <summary>
    /// Observable dictionary of combo box items keyed by string.
    /// </summary>
    public class ObservableDisableableDictionary : DrWPF.Windows.Data.ObservableDictionary<string, ZALVATIAComboBoxItem> {
        private class KeyComparer : IComparer<DictionaryEntry> {
            #region IComparer<DictionaryEntry> Members
            /// <summary>
            /// Key order ignores case under the invariant culture. The keys must be strings, or the
            /// cast throws.
            /// </summary>
            public int Compare(DictionaryEntry entry1, DictionaryEntry entry2) {
                return string.Compare((string)entry1.Key, (string)entry2.Key, StringComparison.InvariantCultureIgnoreCase);
            }
            #endregion
        }
    }
}
