using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace SetTagsNS
{
    /// <summary>About box of the caption viewer (and, named so, of the tag editor): product, version and copyright of this program.</summary>
    public class AboutBoxCaptionPro : Form
    {
        public AboutBoxCaptionPro(string product = "Caption Pro")
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            Name = "AboutBoxCaptionPro";
            Text = "About " + product;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 140);
            Label lblAbout = new Label { Name = "lblAbout", Location = new Point(15, 15), Size = new Size(330, 80) };
            lblAbout.Text = product + Environment.NewLine + "Version " + asm.GetName().Version + Environment.NewLine +
                ((AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyCopyrightAttribute)))?.Copyright;
            Button cmdOK = new Button { Name = "cmdOK", Text = "OK", Location = new Point(270, 105), DialogResult = DialogResult.OK };
            cmdOK.Click += (s, e) => Close();
            Controls.AddRange(new Control[] { lblAbout, cmdOK });
            AcceptButton = cmdOK;
        }
    }
}
