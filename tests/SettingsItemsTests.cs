/*
 * Checks that ObservableDisableableDictionary finds entries by register code, keeps insertion
 * order and hands back the stored item itself.
 */
using System;
using System.Linq;
using CalvaRo;
using Xunit;

namespace Battery_Insider.Tests
{
    public class SettingsItemsTests
    {
        [Fact]
        public void ValueReadFromTheDeviceFindsTheStoredItemAndAnUnknownValueIsReported()
        {
            ObservableDisableableDictionary items = new ObservableDisableableDictionary();
            items.Add("FET", new ZALVATIAComboBoxItem(0, true));
            items.Add("AIHO1 Active Low", new ZALVATIAComboBoxItem(5, true));
            items.Add("AIHO1 Active High", new ZALVATIAComboBoxItem(0x85, false));

            // The lookup goes by ItemCode, so it finds the item even though that item is disabled.
            var found = items.GetItem(0x85);

            // The pair handed back is the one the combo box holds, so selecting it selects that item.
            Assert.Equal("AIHO1 Active High", found.Key);
            Assert.Same(items["AIHO1 Active High"], found.Value);
            Assert.Equal(items.ElementAt(2), found);
            Assert.Equal(new[] { "FET", "AIHO1 Active Low", "AIHO1 Active High" }, items.Select(p => p.Key));
            Assert.True(items.ContainsValue(5));
            Assert.False(items.ContainsValue(6));
            // A code with no item throws instead of giving a default pair, so ContainsValue is the
            // check that avoids this.
            Assert.Throws<InvalidOperationException>(() => items.GetItem(6));
        }
    }
}
