/*
 * Extends an observable dictionary of string keys and ZALVATIAComboBoxItem values with lookups by
 * the ItemCode stored in each value rather than by key. Both lookups scan the pairs in order until
 * one matches.
 */
using System;
using System.Windows;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CalvaRo;

namespace Battery_Insider {
    public class ObservableDisableableDictionary : DrWPF.Windows.Data.ObservableDictionary<string, ZALVATIAComboBoxItem> {
        /// <summary>
        /// Orders dictionary entries by their keys as strings, ignoring case under the invariant
        /// culture; a key that is not a string makes the cast throw.
        /// </summary>
        private class KeyComparer : IComparer<DictionaryEntry> {
            #region IComparer<DictionaryEntry> Members
            public int Compare(DictionaryEntry entry1, DictionaryEntry entry2) {
                return string.Compare((string)entry1.Key, (string)entry2.Key, StringComparison.InvariantCultureIgnoreCase);
            }
            #endregion
        }

        /// <summary>
        /// The stored pair whose item has this code; throws when no item has it.
        /// </summary>
        public KeyValuePair<string, ZALVATIAComboBoxItem> GetItem(ushort itemCode) {
            return this.First(p => p.Value.ItemCode == itemCode);
        }

        /// <summary>
        /// Returns false on an empty dictionary or when no code matches, where GetItem would throw
        /// instead.
        /// </summary>
        public bool ContainsValue(int itemCode) {
            return this.Any(p => p.Value.ItemCode == itemCode);
        }
    }
}
