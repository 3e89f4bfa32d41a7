/*
 * Shows a marquee progress dialog on its own thread while the caller keeps working, and closes it
 * when asked. DisplayProgressBar starts a BackgroundWorker whose DoWork builds the form and starts
 * a second thread that shows it modally. The worker then polls until that thread ends. When
 * cancellation is pending, it closes and disposes the form, going through Invoke when needed,
 * waits up to three seconds for the thread, and aborts the thread if it is still running.
 * CloseProgressBar only requests that cancellation, on the worker held in the static field, which
 * each DisplayProgressBar call replaces.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using System.Drawing;

namespace BELLERO.Client
{
	public class ProgressBarForm : Form
	{
		private IContainer components = null;
		public ProgressBar progressBar;
		public Label progressBarLabel;

		public ProgressBarForm(string title, string message)
		{
			InitializeComponent();
			this.Text = title;
			this.progressBarLabel.Text = message;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.progressBar = new ProgressBar();
			this.progressBarLabel = new Label();
			this.SuspendLayout();
			// 
			// progressBar
			// 
			this.progressBar.Location = new Point(16, 30);
			this.progressBar.MarqueeAnimationSpeed = 5;
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new Size(348, 23);
			this.progressBar.Style = ProgressBarStyle.Marquee;
			this.progressBar.TabIndex = 1;
			this.progressBar.UseWaitCursor = true;
			// 
			// progressBarLabel
			// 
			this.progressBarLabel.AutoSize = true;
			this.progressBarLabel.Location = new Point(13, 13);
			this.progressBarLabel.Name = "progressBarLabel";
			this.progressBarLabel.Size = new Size(54, 13);
			this.progressBarLabel.TabIndex = 0;
			this.progressBarLabel.Text = string.Empty;
			this.progressBarLabel.UseWaitCursor = true;
			// 
			// ProgressBarForm
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.BackColor = SystemColors.ControlLightLight;
			this.ClientSize = new Size(380, 75);
			this.ControlBox = false;
			this.Controls.Add(this.progressBarLabel);
			this.Controls.Add(this.progressBar);
			this.Cursor = Cursors.WaitCursor;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "ProgressBarForm";
			this.Padding = new Padding(0, 0, 16, 16);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = string.Empty;
			this.UseWaitCursor = true;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}

	public static class ProgressBarHandler
	{
		/// <summary>
		/// Holds only the worker from the latest DisplayProgressBar call, and CloseProgressBar acts
		/// on that one.
		/// </summary>
		private static BackgroundWorker bgwProgress;
		public static void DisplayProgressBar(string title, string message)
		{
			bgwProgress = new BackgroundWorker();
			bgwProgress.WorkerSupportsCancellation = true;

			bgwProgress.DoWork += (object obj, DoWorkEventArgs args) =>
			{
				ProgressBarForm pbfProgress;
				BackgroundWorker worker = obj as BackgroundWorker;
				// The two-element array passed to RunWorkerAsync below, with the title at index 0
				// and the message at index 1.
				string[] param = (string[])args.Argument;

				pbfProgress = new ProgressBarForm(param[0], param[1]);

				Thread thread = new Thread(() => {
					try
					{
						pbfProgress.TopMost = true;
						pbfProgress.Focus();
						pbfProgress.BringToFront();
						pbfProgress.StartPosition = FormStartPosition.CenterScreen;

						var dialogResult = pbfProgress.ShowDialog();
					}
					catch
					{
						Logger.Debug("ERROR window thread");
					}
				});

				thread.Start();

				// The loop ends once ShowDialog returns on the dialog thread, so DoWork finishes
				// only after the form is gone.
				while (thread.IsAlive)
				{
					if (worker.CancellationPending)
					{
						try
						{
							if (pbfProgress.InvokeRequired)
							{
								var t = pbfProgress.Invoke((MethodInvoker)delegate ()
								{
									pbfProgress.Close();
									pbfProgress.Dispose();
								});
							}
							else
							{
								pbfProgress.Close();
								pbfProgress.Dispose();
							}

							// Gives the dialog thread up to 3000 ms to leave ShowDialog after the
							// close.
							bool isClosed = thread.Join(3000);
						}
						catch
						{
							Logger.Debug("Window cannot close normally");
						}

						if (thread.IsAlive)
						{
							Logger.Debug("Forced close");
							thread.Abort();
						}

						args.Cancel = true;
					}

					Thread.SpinWait(1);
				}
			};

			bgwProgress.RunWorkerAsync(new string[] { title, message });
		}

		public static void CloseProgressBar()
		{
			try
			{
				if (bgwProgress != null)
				{
					bgwProgress.CancelAsync();
				}
			}
			catch(Exception ex)
			{
				Logger.Error("The progress bar could not be canceled due to the following exception.", ex);
			}
		}
	}
}
