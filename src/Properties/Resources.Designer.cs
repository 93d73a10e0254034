namespace Battery_Insider.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("Battery_Insider.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static global::System.Drawing.Bitmap _4_512
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("_4_512", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap black_open_folder_symbol_of_interface
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("black_open_folder_symbol_of_interface", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap diskette_save_interface_symbol
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("diskette_save_interface_symbol", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap EMPTY
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("EMPTY", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap errorIcon
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("errorIcon", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap info2_16x16
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("info2_16x16", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap infoIcon
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("infoIcon", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap Preferences
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Preferences", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap upload_interface_symbol_of_up_arrow_and_a_tray
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("upload_interface_symbol_of_up_arrow_and_a_tray", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap warningIcon
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("warningIcon", resourceCulture); }
        }
    }
}
