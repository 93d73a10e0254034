/*
 * Declares a class that holds no state and has only a parameterless constructor.
 */
namespace Battery_Insider {

    class BluetoothDriver {
        #region Constructors

        public BluetoothDriver() { }
        #endregion
    }
}
