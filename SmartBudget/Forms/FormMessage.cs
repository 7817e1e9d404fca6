/*
 * Shows a fixed, centered window with a single message and no buttons or control box, so the user
 * cannot close it and the code that shows it must close it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Окно "Ждите": сообщение на время фоновой операции (закрывает вызвавший код)
    /// </summary>
    public class FormMessage : Form
    {
        public FormMessage(string caption, string text)
        {
            Text = caption;
            Size = new Size(320, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            // Without the control box the title bar has no close button.
            ControlBox = false;
            ShowInTaskbar = false;
            var label = new Label();
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Text = text;
            Controls.Add(label);
        }
    }
}
