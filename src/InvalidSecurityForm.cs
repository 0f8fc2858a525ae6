using System.Windows.Forms;

namespace LaunchPad
{
    /// <summary>
    /// Asks whether to go on with a server whose certificate failed validation: Yes goes on, No
    /// stops, and the check box tells whether the user wants the server remembered.
    /// </summary>
    public partial class InvalidSecurityForm : Form
    {
        /// <summary>
        /// What the user chose beside Yes or No
        /// </summary>
        public class SecurityChoice
        {
            public bool Remember { get; set; }
        }

        public InvalidSecurityForm(string message)
        {
            InitializeComponent();
            this.messageLabel.Text = message;
        }

        public SecurityChoice Result
        {
            get { return new SecurityChoice { Remember = this.rememberCheckBox.Checked }; }
        }
    }
}
