/*
 * Modal text prompt: the constructor sets title, message, button label and starting input; OK sets
 * DialogResult true, and DialogAnswer returns the typed text.
 */
using System.Windows;

namespace Song_Manager
{

	public partial class TextDialog : Window
	{
		public TextDialog(string title, string text, string okbuttontext, string inputdefault)
		{
			InitializeComponent();
			DTitle.Text = title;
			DText.Text = text;
			DOk.Content = okbuttontext;
			DInput.Text = inputdefault;
		}

		private void DOk_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		/// <summary>
		/// Preselecting the default lets typing replace it.
		/// </summary>
		private void Window_ContentRendered(object sender, System.EventArgs e)
		{
			this.DInput.SelectAll();
			this.DInput.Focus();
		}

		public string DialogAnswer
		{
			get { return this.DInput.Text; }
		}
	}

}
