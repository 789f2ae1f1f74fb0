using System;
using System.Drawing;
using System.Windows.Forms;

namespace Telsano.Setting
{
    /// <summary>
    /// Puts a form back where, and as big as, it was when it was last closed
    /// </summary>
    public class AwFormSetting
    {
        /// <summary>
        /// Move the form to its last position. The position is kept when the form closes
        /// </summary>
        /// <param name="form">Target form</param>
        public void RestoreLocation(Form form)
        {
            int x, y;
            AwIni awIni = new AwIni();

            // The values sit in the program's ini file, in the product's section, under keys
            // named after the form, e.g. "FormAddressBookLeft". Nothing stored yet keeps the
            // form's own start position.
            if (int.TryParse(awIni.GetValue(Application.ProductName, form.Name + "Left", ""), out x) &&
                int.TryParse(awIni.GetValue(Application.ProductName, form.Name + "Top", ""), out y))
            {
                form.StartPosition = FormStartPosition.Manual;
                form.Location = new Point(x, y);
            }
            form.FormClosed += new FormClosedEventHandler(saveLocation);
        }

        /// <summary>
        /// Size the form as it was last. The size is kept when the form closes
        /// </summary>
        /// <param name="form">Target form</param>
        public void RestoreSize(Form form)
        {
            int width, height;
            AwIni awIni = new AwIni();

            if (int.TryParse(awIni.GetValue(Application.ProductName, form.Name + "Width", ""), out width) &&
                int.TryParse(awIni.GetValue(Application.ProductName, form.Name + "Height", ""), out height))
            {
                form.Size = new Size(width, height);
            }
            form.FormClosed += new FormClosedEventHandler(saveSize);
        }

        private void saveLocation(object sender, FormClosedEventArgs e)
        {
            Form form = (Form)sender;
            AwIni awIni = new AwIni();

            awIni.WriteValue(Application.ProductName, form.Name + "Left", form.Location.X.ToString());
            awIni.WriteValue(Application.ProductName, form.Name + "Top", form.Location.Y.ToString());
        }

        private void saveSize(object sender, FormClosedEventArgs e)
        {
            Form form = (Form)sender;
            AwIni awIni = new AwIni();

            awIni.WriteValue(Application.ProductName, form.Name + "Width", form.Size.Width.ToString());
            awIni.WriteValue(Application.ProductName, form.Name + "Height", form.Size.Height.ToString());
        }
    }
}
