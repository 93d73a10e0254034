/*
 * Name-keyed tables of register descriptions, built one call per entry through Add overloads that
 * assemble the record from plain arguments. QuattroDictionary stores class instances;
 * TripleDictionary stores RegisterTriple structs.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;
using System.Windows;
using System.Windows.Controls;

namespace Battery_Insider
{
    public class RegisterQuattro
    {
        public int startRegister;
        public int registerQuantity;
        public int registerFactor;
        public string registerText;
        public byte registerTBTnumberPrecision;    // number of decimal places for the value
        public ComboBoxState_e registerComboBoxState;    // unset, set by device, set by user
        public ObservableDisableableDictionary comboBoxItems;
    }

    class QuattroDictionary : Dictionary<string, RegisterQuattro>
    {
        /// <summary>
        /// Optional arguments default to precision 0, ValueNotSet and no items. A duplicate key
        /// throws, as with any Dictionary. Each entry is a new object stored by reference, so
        /// changing the combo box state on a looked-up entry changes the stored entry.
        /// </summary>
        public void Add(
            string key,
            int startReg,
            int regQuantity,
            int regFactor,
            string text,
            byte textboxNumberPrecision = 0,
            ComboBoxState_e comboBoxState = ComboBoxState_e.ValueNotSet,
            ObservableDisableableDictionary cbItems = null)
        {
            RegisterQuattro reg = new RegisterQuattro();
            reg.startRegister = startReg; reg.registerQuantity = regQuantity; reg.registerFactor = regFactor;
            reg.registerText = text;
            reg.registerTBTnumberPrecision = textboxNumberPrecision;
            reg.registerComboBoxState = comboBoxState;
            reg.comboBoxItems = cbItems;
            base.Add(key, reg);
        }
    }

    class TripleDictionary : Dictionary<string, RegisterTriple>
    {
        /// <summary>
        /// Builds a RegisterTriple from the arguments; a duplicate key throws, as with any
        /// Dictionary.
        /// </summary>
        public void Add(
            string key, int startReg, int startPos, int numOfBits)
        {
            // RegisterTriple is a struct, so any value read back from the dictionary is a copy,
            // and editing it takes effect only when it is assigned back to its key.
            RegisterTriple reg;
            reg.startRegister = startReg; reg.bitStartPosition = startPos; reg.numberOfBits = numOfBits;
            base.Add(key, reg);
        }
    }
}
