/*
 * Copies every file under two chosen source folders, with their subfolders, into one output folder
 * at the same relative paths. The copying runs on a BackgroundWorker so the window stays
 * responsive. The Combine click hands the three paths to runProgress on the worker thread.
 * runProgress sends percentages and batches of log lines to bgWorker_ProgressChanged on the UI
 * thread, and backgroundWorker1_RunWorkerCompleted re-enables the buttons and writes the outcome.
 * The logShown flag holds back each routine report until the UI has shown the previous one, and
 * the Close button doubles as Cancel while a run is going.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using	System.Data.Sql;
using	System.Data.SqlClient;

namespace combine {
	public partial class Form1 : Form {
	
		/// <summary>
		/// InitializeComponent must run first, because it creates the backgroundWorker1 that
		/// InitializeBackgoundWorker hooks up.
		/// </summary>
		public Form1()	{
			InitializeComponent();
			InitializeBackgoundWorker();
			}
			
		/// <summary>
		/// WorkerReportsProgress and WorkerSupportsCancellation must stay true here, or the
		/// ReportProgress and CancelAsync calls in this form throw InvalidOperationException.
		/// </summary>
		private void InitializeComponent() {
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.srcSelectLabel2 = new System.Windows.Forms.Label();
			this.srcSelectLabel1 = new System.Windows.Forms.Label();
			this.source2SelectButton = new System.Windows.Forms.Button();
			this.source2SelectPath = new System.Windows.Forms.TextBox();
			this.source1SelectPath = new System.Windows.Forms.TextBox();
			this.source1SelectButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.outputFolderPath = new System.Windows.Forms.TextBox();
			this.outputFplderSelectButton = new System.Windows.Forms.Button();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.combineButton = new System.Windows.Forms.Button();
			this.progressText = new System.Windows.Forms.TextBox();
			this.prigressLabel = new System.Windows.Forms.Label();
			this.numLabel = new System.Windows.Forms.Label();
			this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
			this.outputLabel = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.srcSelectLabel2);
			this.groupBox1.Controls.Add(this.srcSelectLabel1);
			this.groupBox1.Controls.Add(this.source2SelectButton);
			this.groupBox1.Controls.Add(this.source2SelectPath);
			this.groupBox1.Controls.Add(this.source1SelectPath);
			this.groupBox1.Controls.Add(this.source1SelectButton);
			this.groupBox1.Location = new System.Drawing.Point(18, 10);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(584, 112);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			// 
			// srcSelectLabel2
			// 
			this.srcSelectLabel2.AutoSize = true;
			this.srcSelectLabel2.Font = new System.Drawing.Font("MS UI Gothic", 12F);
			this.srcSelectLabel2.Location = new System.Drawing.Point(10, 60);
			this.srcSelectLabel2.Name = "srcSelectLabel2";
			this.srcSelectLabel2.Size = new System.Drawing.Size(117, 16);
			this.srcSelectLabel2.TabIndex = 5;
			this.srcSelectLabel2.Text = "Source 2 Select";
			// 
			// srcSelectLabel1
			// 
			this.srcSelectLabel1.AutoSize = true;
			this.srcSelectLabel1.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.srcSelectLabel1.Location = new System.Drawing.Point(10, 10);
			this.srcSelectLabel1.Name = "srcSelectLabel1";
			this.srcSelectLabel1.Size = new System.Drawing.Size(117, 16);
			this.srcSelectLabel1.TabIndex = 4;
			this.srcSelectLabel1.Text = "Source 1 Select";
			// 
			// source2SelectButton
			// 
			this.source2SelectButton.Location = new System.Drawing.Point(494, 79);
			this.source2SelectButton.Name = "source2SelectButton";
			this.source2SelectButton.Size = new System.Drawing.Size(75, 19);
			this.source2SelectButton.TabIndex = 3;
			this.source2SelectButton.Text = "Select";
			this.source2SelectButton.UseVisualStyleBackColor = true;
			this.source2SelectButton.Click += new System.EventHandler(this.source2SelectButton_Click);
			// 
			// source2SelectPath
			// 
			this.source2SelectPath.Location = new System.Drawing.Point(14, 79);
			this.source2SelectPath.Name = "source2SelectPath";
			this.source2SelectPath.Size = new System.Drawing.Size(464, 19);
			this.source2SelectPath.TabIndex = 2;
			// 
			// source1SelectPath
			// 
			this.source1SelectPath.Location = new System.Drawing.Point(14, 29);
			this.source1SelectPath.Name = "source1SelectPath";
			this.source1SelectPath.Size = new System.Drawing.Size(464, 19);
			this.source1SelectPath.TabIndex = 1;
			// 
			// source1SelectButton
			// 
			this.source1SelectButton.Location = new System.Drawing.Point(494, 27);
			this.source1SelectButton.Name = "source1SelectButton";
			this.source1SelectButton.Size = new System.Drawing.Size(75, 23);
			this.source1SelectButton.TabIndex = 0;
			this.source1SelectButton.Text = "Select";
			this.source1SelectButton.UseVisualStyleBackColor = true;
			this.source1SelectButton.Click += new System.EventHandler(this.source1SelectButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(521, 416);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 1;
			this.cancelButton.Text = "Close";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// outputFolderPath
			// 
			this.outputFolderPath.Location = new System.Drawing.Point(32, 158);
			this.outputFolderPath.Name = "outputFolderPath";
			this.outputFolderPath.Size = new System.Drawing.Size(464, 19);
			this.outputFolderPath.TabIndex = 2;
			// 
			// outputFplderSelectButton
			// 
			this.outputFplderSelectButton.Location = new System.Drawing.Point(512, 155);
			this.outputFplderSelectButton.Name = "outputFplderSelectButton";
			this.outputFplderSelectButton.Size = new System.Drawing.Size(75, 23);
			this.outputFplderSelectButton.TabIndex = 3;
			this.outputFplderSelectButton.Text = "Select";
			this.outputFplderSelectButton.UseVisualStyleBackColor = true;
			this.outputFplderSelectButton.Click += new System.EventHandler(this.outputFplderSelectButton_Click);
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(128, 193);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(362, 23);
			this.progressBar.TabIndex = 4;
			// 
			// combineButton
			// 
			this.combineButton.Location = new System.Drawing.Point(430, 416);
			this.combineButton.Name = "combineButton";
			this.combineButton.Size = new System.Drawing.Size(75, 23);
			this.combineButton.TabIndex = 6;
			this.combineButton.Text = "Combine";
			this.combineButton.UseVisualStyleBackColor = true;
			this.combineButton.Click += new System.EventHandler(this.combineButton_Click);
			// 
			// progressText
			// 
			this.progressText.BackColor = System.Drawing.SystemColors.Window;
			this.progressText.Enabled = false;
			this.progressText.Location = new System.Drawing.Point(25, 234);
			this.progressText.Multiline = true;
			this.progressText.Name = "progressText";
			this.progressText.ReadOnly = true;
			this.progressText.Size = new System.Drawing.Size(577, 167);
			this.progressText.TabIndex = 9;
			// 
			// prigressLabel
			// 
			this.prigressLabel.AutoSize = true;
			this.prigressLabel.Font = new System.Drawing.Font("MS UI Gothic", 12F);
			this.prigressLabel.Location = new System.Drawing.Point(23, 193);
			this.prigressLabel.Name = "prigressLabel";
			this.prigressLabel.Size = new System.Drawing.Size(104, 16);
			this.prigressLabel.TabIndex = 10;
			this.prigressLabel.Text = "Progress of all";
			// 
			// numLabel
			// 
			this.numLabel.AutoSize = true;
			this.numLabel.Font = new System.Drawing.Font("MS UI Gothic", 12F);
			this.numLabel.Location = new System.Drawing.Point(503, 200);
			this.numLabel.Name = "numLabel";
			this.numLabel.Size = new System.Drawing.Size(34, 16);
			this.numLabel.TabIndex = 11;
			this.numLabel.Text = "  0%";
			// 
			// backgroundWorker1
			// 
			this.backgroundWorker1.WorkerReportsProgress = true;
			this.backgroundWorker1.WorkerSupportsCancellation = true;
			// 
			// outputLabel
			// 
			this.outputLabel.AutoSize = true;
			this.outputLabel.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.outputLabel.Location = new System.Drawing.Point(23, 136);
			this.outputLabel.Name = "outputLabel";
			this.outputLabel.Size = new System.Drawing.Size(150, 16);
			this.outputLabel.TabIndex = 12;
			this.outputLabel.Text = "Output Folder Select";
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(633, 483);
			this.ControlBox = false;
			this.Controls.Add(this.outputLabel);
			this.Controls.Add(this.numLabel);
			this.Controls.Add(this.prigressLabel);
			this.Controls.Add(this.progressText);
			this.Controls.Add(this.combineButton);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.outputFplderSelectButton);
			this.Controls.Add(this.outputFolderPath);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.ShowIcon = false;
			this.Text = "Combine extracted data";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		
		private void InitializeBackgoundWorker() {
                    // runProgress runs on a pool thread, while the other two handlers are raised
                    // on the UI thread, so only they may touch controls.
                    backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(runProgress);
                    backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(bgWorker_ProgressChanged);
                    backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);
		}
		
		
		private void source1SelectButton_Click(object sender, EventArgs e){	//source1 OPEN BUTTON
			// One dialog serves all three Select buttons, so it opens at whichever folder was
			// chosen last.
			if(folderBrowserDialog.ShowDialog() == DialogResult.OK) {
					source1SelectPath.Text = folderBrowserDialog.SelectedPath;
			}
		}
	
		private void source2SelectButton_Click(object sender, EventArgs e) {   //source2 OPEN BUTTON
			if(folderBrowserDialog.ShowDialog() == DialogResult.OK) {
					source2SelectPath.Text = folderBrowserDialog.SelectedPath;
			}
		}
		
		
		private void cancelButton_Click(object sender, EventArgs e) {   //CANCEL BUTTON
			string message = null ;
			string caption = null ;

			// The button's text is the mode flag: combineButton_Click sets it to Cancel and the
			// completed handler sets it back.
			if(cancelButton.Text.Equals("Cancel")){		//Cancelの場合
				message = "Cancel combine?";
				caption = "Warn";
				
				if(MessageBox.Show (this , message, caption, MessageBoxButtons.YesNo)==DialogResult.No) {
					return;
				}
				// CancelAsync only sets CancellationPending, which the worker checks before each
				// file, so the copy in progress finishes first.
				backgroundWorker1.CancelAsync();
				cancelButton.Text = "Close";
			}else{							//Closeの場合
				message = "Exit combine?";
				caption = "Exit";
				MessageBoxButtons buttons = MessageBoxButtons.YesNo;
				DialogResult result;

				result = MessageBox.Show (this , message, caption, buttons);
				if(result == DialogResult.No) {
					return;
				}
				
				// With the ControlBox turned off, this button is the form's way to close.
				Close();
			}
		}
		
		
		
		private void outputFplderSelectButton_Click(object sender, EventArgs e) {  //output folder OPEN BUTTON
			if(folderBrowserDialog.ShowDialog() == DialogResult.OK) {
					outputFolderPath.Text = folderBrowserDialog.SelectedPath;
			}
		}
		
		private void combineButton_Click(object sender, EventArgs e) {
				
		MessageBox.Show (this , "Start!!");
			// These stay disabled until backgroundWorker1_RunWorkerCompleted runs, so no second
			// run or new folder choice can start mid-run.
			combineButton.Enabled = false;
			source1SelectButton.Enabled = false;
			source2SelectButton.Enabled = false;
			outputFplderSelectButton.Enabled = false;
			cancelButton.Text = "Cancel";
			// RunWorkerAsync throws InvalidOperationException if the worker is already busy.
			// The worker thread gets the paths as its argument, so it touches no control.
			backgroundWorker1.RunWorkerAsync(new string[] { source1SelectPath.Text, source2SelectPath.Text, outputFolderPath.Text });
		}
		
		
		//ここからバックグラウンド処理
			
		private void runProgress(object sender, DoWorkEventArgs e) {
			// Source 1 is copied first, so a file that both sources hold ends as Source 2's copy.
			BackgroundWorker worker = (BackgroundWorker)sender;
			string[] paths = (string[])e.Argument;
			// An empty or missing folder path makes GetFiles throw, and that exception reaches the
			// completed handler as e.Error.
			string[][] files = { Directory.GetFiles(paths[0], "*", SearchOption.AllDirectories), Directory.GetFiles(paths[1], "*", SearchOption.AllDirectories) };
			// When both folders are empty, all is 0, the loop never runs, and no percentage is
			// divided by it.
			int all = files[0].Length + files[1].Length;
			int done = 0;
			StringBuilder log = new StringBuilder();
			Directory.CreateDirectory(paths[2]);
			for(int i = 0; i < files.Length; i++) {
				foreach(string file in files[i]) {
					if(worker.CancellationPending) {
						// With 3 of 8 files done, 3 * 100 / 8 gives 37 by integer division.
						worker.ReportProgress(done * 100 / all, log.ToString());
						e.Cancel = true;
						return;
					}
					string relative = file.Substring(paths[i].Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
					string output = Path.Combine(paths[2], relative);
					try {
						Directory.CreateDirectory(Path.GetDirectoryName(output));
						// The true argument overwrites any file already at the output path.
						File.Copy(file, output, true);
					} catch {
						// The files copied before the failure still get their lines in the log.
						worker.ReportProgress(done * 100 / all, log.ToString());
						throw;
					}
					done++;
					log.AppendLine("Source " + (i + 1) + ": " + relative);
					// Appending to the log box is slower than copying a small file, so a report per file
					// would pile up on the UI thread and a click on Cancel would wait behind them. The
					// lines gather here until the last report is shown.
					if(logShown || done == all) {
						logShown = false;
						worker.ReportProgress(done * 100 / all, log.ToString());
						log.Clear();
					}
				}
			}
			// The file count reaches the completed handler as e.Result.
			e.Result = done;
		}
		
		private void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e){
			// Percentages stay within 0 to 100, the bar's default range.
			progressBar.Value = e.ProgressPercentage;
			numLabel.Text = progressBar.Value.ToString("D")+"%";
			progressText.AppendText((string)e.UserState);
			// Setting this to true lets the worker send its next batch.
			logShown = true;
		}
		
		
		private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {  //終了時処理
			combineButton.Enabled = true;
			source1SelectButton.Enabled = true;
			source2SelectButton.Enabled = true;
			outputFplderSelectButton.Enabled = true;
			cancelButton.Text = "Close";
			// An exception thrown in runProgress, including a rethrown copy failure, arrives here
			// as e.Error.
			if(e.Error != null) {
				progressText.AppendText(e.Error.Message + Environment.NewLine);
			} else if(e.Cancelled) {
				progressText.AppendText("Canceled" + Environment.NewLine);
			} else {
				progressText.AppendText(e.Result + " files combined" + Environment.NewLine);
			}
		}

		/// <summary>
		/// Base disposal still runs when disposing components throws.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing) {
				try {
					if(components != null) {
						components.Dispose();
					}
				} finally {
					base.Dispose(true);
				}
			} else {
				base.Dispose(false);
			}
		}

		
		//変数一覧
		
		//ボタン群
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button source1SelectButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
		private System.Windows.Forms.TextBox source1SelectPath;			//ソース1 選択
		private System.Windows.Forms.Button source2SelectButton;		//ソース2 選択
		private System.Windows.Forms.TextBox source2SelectPath;
		
		private System.Windows.Forms.TextBox outputFolderPath;	//outputFolder select
		private System.Windows.Forms.Button outputFplderSelectButton;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Button combineButton;
		private System.Windows.Forms.TextBox progressText;
		private System.Windows.Forms.Label prigressLabel;
		private System.Windows.Forms.Label numLabel;
		private System.ComponentModel.BackgroundWorker backgroundWorker1;
		/// <summary>
		/// The field is volatile because the UI thread writes it and the worker reads it. It starts
		/// as true so the first copied file is reported at once.
		/// </summary>
		private volatile bool logShown = true;		//set when the last progress report is shown
		private System.Windows.Forms.Label srcSelectLabel2;
		private System.Windows.Forms.Label srcSelectLabel1;
		private System.Windows.Forms.Label outputLabel;
		private System.ComponentModel.Container components = null;
		

		
	}
}
