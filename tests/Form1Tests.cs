/*
 * Tests Form1 by driving its private handlers and fields through reflection, with a fresh
 * temporary folder and a shown form for each test, both removed in Dispose. The form's modal
 * prompts are answered by a Windows Forms timer that must be queued before the handler that opens
 * them is invoked. Combine runs a full merge through the form's own background worker and pumps
 * messages until it completes. Other tests call runProgress directly with a worker they build, and
 * check the output files, log text and button states.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace combine {
	public class Form1Tests : IDisposable {
		/// <summary>
		/// Lets Get and Call reach Form1's non-public instance members by name; a wrong name makes
		/// GetField or GetMethod return null, and the test then fails with a
		/// NullReferenceException.
		/// </summary>
		const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
		/// <summary>
		/// Each test instance gets its own random folder, so files never leak between tests.
		/// </summary>
		readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		readonly Form1 form = new Form1();

		public Form1Tests() {
			Directory.CreateDirectory(root);
			form.Show();
		}

		public void Dispose() {
			form.Dispose();
			// The recursive delete also removes output folders the runs created.
			Directory.Delete(root, true);
		}

		T Get<T>(string name) {
			return (T)typeof(Form1).GetField(name, Private).GetValue(form);
		}

		void Call(string name, params object[] args) {
			// Invoke wraps an exception thrown by the handler in TargetInvocationException, which
			// Assert.ThrowsAny still accepts.
			typeof(Form1).GetMethod(name, Private).Invoke(form, args);
		}

		void Click(string handler) {
			Call(handler, form, EventArgs.Empty);
		}

		// From the message loop that runs next, the first open form that fits gets the action, once.
		static void WhenOpen(Func<Form, bool> fits, Action<Form> action) {
			// A Windows Forms timer ticks only while this thread pumps messages, which a modal
			// dialog's own loop does while its Show call waits.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (sender, e) => {
				foreach(Form open in Application.OpenForms) {
					if(fits(open)) {
						// Disposing before acting stops later ticks, so the action runs once even
						// if it pumps messages itself.
						timer.Dispose();
						action(open);
						return;
					}
				}
			};
			timer.Start();
		}

		// The next modal dialog that opens, a MessageBox or the FolderBrowserDialog, is answered with result.
		static void Answer(DialogResult result) {
			WhenOpen(open => !(open is Form1), dialog => {
				dialog.DialogResult = result;
				dialog.Close();
			});
		}

		void MakeFile(string relative, string content) {
			string path = Path.Combine(root, relative);
			// Creates missing parent folders so nested paths such as "s1/sub/b.txt" can be
			// written.
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, content);
		}

		// Clicks Combine as the user does, answers "Start!!" and pumps messages until the run has ended,
		// so the worker's events come back to this thread as they do under Application.Run.
		void Combine(string source1, string source2, string output) {
			Get<TextBox>("source1SelectPath").Text = source1;
			Get<TextBox>("source2SelectPath").Text = source2;
			Get<TextBox>("outputFolderPath").Text = output;
			bool ended = false;
			// Subscribed before the click so the completion can't be missed.
			Get<BackgroundWorker>("backgroundWorker1").RunWorkerCompleted += (sender, e) => ended = true;
			// Without this context, the worker would raise ProgressChanged and RunWorkerCompleted
			// on pool threads instead of posting them to this thread.
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			// Queued first because the confirmation prompt blocks Click until it is answered.
			Answer(DialogResult.OK);
			Click("combineButton_Click");
			// After 30 seconds a hung run becomes a failed assertion instead of an endless loop.
			DateTime limit = DateTime.Now.AddSeconds(30);
			while(!ended) {
				Assert.True(DateTime.Now < limit, "the combine did not end");
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}

		/// <summary>
		/// The state the form is expected to return to after a run ends, whether the run succeeded
		/// or failed.
		/// </summary>
		void AssertIdle() {
			foreach(string button in new[] { "combineButton", "source1SelectButton", "source2SelectButton", "outputFplderSelectButton" }) {
				Assert.True(Get<Button>(button).Enabled, button);
			}
			Assert.Equal("Close", Get<Button>("cancelButton").Text);
		}

		[Fact]
		public void StartOpensTheWindow() {
			string title = null;
			// The first visible window other than the test's form is the one Main opens; closing
			// it ends Application.Run so Invoke returns.
			WhenOpen(open => open != form && open.Visible, window => {
				title = window.Text;
				window.Close();
			});
			typeof(Form1).Assembly.GetType("combine.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
			Assert.Equal("Combine extracted data", title);
		}

		[Fact]
		public void SelectFillsOnlyItsOwnBox() {
			// Each row pairs a handler with its box; rows run in order, so earlier boxes stay
			// filled.
			string[,] cases = { { "source1SelectButton_Click", "source1SelectPath" }, { "source2SelectButton_Click", "source2SelectPath" }, { "outputFplderSelectButton_Click", "outputFolderPath" } };
			FolderBrowserDialog dialog = Get<FolderBrowserDialog>("folderBrowserDialog");
			for(int i = 0; i < cases.GetLength(0); i++) {
				string folder = Path.Combine(root, "chosen" + i);
				dialog.SelectedPath = folder;
				Answer(DialogResult.OK);
				Click(cases[i, 0]);
				for(int box = 0; box < cases.GetLength(0); box++) {
					// At i = 1, boxes 0 and 1 must hold chosen0 and chosen1 and box 2 must still
					// be empty.
					Assert.Equal(box <= i ? Path.Combine(root, "chosen" + box) : "", Get<TextBox>(cases[box, 1]).Text);
				}
				// With Cancel, the box keeps its value even though SelectedPath now points
				// elsewhere.
				dialog.SelectedPath = Path.Combine(root, "not chosen");
				Answer(DialogResult.Cancel);
				Click(cases[i, 0]);
				Assert.Equal(folder, Get<TextBox>(cases[i, 1]).Text);
			}
		}

		[Fact]
		public void CombineMergesBothSourcesWithSource2Winning() {
			MakeFile("s1/a.txt", "one");
			MakeFile("s1/sub/b.txt", "b");
			MakeFile("s2/a.txt", "two");
			MakeFile("s2/c.txt", "c");
			string output = Path.Combine(root, "out");
			Combine(Path.Combine(root, "s1"), Path.Combine(root, "s2"), output);

			Assert.Equal("two", File.ReadAllText(Path.Combine(output, "a.txt")));
			Assert.Equal("b", File.ReadAllText(Path.Combine(output, "sub", "b.txt")));
			Assert.Equal("c", File.ReadAllText(Path.Combine(output, "c.txt")));
			// a.txt is in both sources, so four copies land as three files.
			Assert.Equal(3, Directory.GetFiles(output, "*", SearchOption.AllDirectories).Length);
			Assert.Equal(100, Get<ProgressBar>("progressBar").Value);
			Assert.Equal("100%", Get<Label>("numLabel").Text);
			string log = Get<TextBox>("progressText").Text;
			// Logged paths are relative to their source and use the platform's separator.
			foreach(string line in new[] { "Source 1: a.txt", "Source 1: " + Path.Combine("sub", "b.txt"), "Source 2: a.txt", "Source 2: c.txt", "4 files combined" }) {
				Assert.Contains(line, log);
			}
			AssertIdle();
		}

		[Fact]
		public void CombineWithAnEmptySourceShowsTheError() {
			MakeFile("s2/c.txt", "c");
			string output = Path.Combine(root, "out");
			Combine("", Path.Combine(root, "s2"), output);

			// The expected text comes from the same call on an empty path, so no platform-specific
			// message is hard-coded.
			string message = Assert.ThrowsAny<Exception>(() => Directory.GetFiles("", "*", SearchOption.AllDirectories)).Message;
			Assert.Contains(message, Get<TextBox>("progressText").Text);
			Assert.False(Directory.Exists(output));
			AssertIdle();

			// Source 2's folder x can't be made where Source 1's file x was copied. No form shows the
			// first line here, so the lines after it are still waiting when the copy fails.
			MakeFile("s1/a.txt", "a");
			MakeFile("s1/x", "x");
			MakeFile("s2/x/y.txt", "y");
			string log = "";
			BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
			worker.ProgressChanged += (sender, e) => log += e.UserState;
			// The worker is called directly rather than through RunWorkerAsync, so runProgress
			// runs on this thread and its exception reaches the assertion; the argument is source
			// 1, source 2, output.
			Assert.ThrowsAny<Exception>(() => Call("runProgress", worker, new DoWorkEventArgs(new[] { Path.Combine(root, "s1"), Path.Combine(root, "s2"), output })));
			Assert.Contains("Source 1: a.txt", log);
			Assert.Contains("Source 1: x", log);
		}

		[Fact]
		public void CancelStopsTheMergeAndTheButtonAsksFirst() {
			MakeFile("s1/a.txt", "one");
			string output = Path.Combine(root, "out");
			BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
			// CancellationPending is already true when runProgress starts.
			worker.CancelAsync();
			DoWorkEventArgs args = new DoWorkEventArgs(new[] { Path.Combine(root, "s1"), Path.Combine(root, "s1"), output });
			Call("runProgress", worker, args);
			Assert.True(args.Cancel);
			// GetFiles would throw if output were missing, so the folder must exist but hold no
			// files.
			Assert.Empty(Directory.GetFiles(output, "*", SearchOption.AllDirectories));

			Button cancelButton = Get<Button>("cancelButton");
			// Sets the button's text to Cancel so the handler takes its cancel branch: No keeps
			// the text, Yes turns it back to Close.
			cancelButton.Text = "Cancel";
			Answer(DialogResult.No);
			Click("cancelButton_Click");
			Assert.Equal("Cancel", cancelButton.Text);
			Answer(DialogResult.Yes);
			Click("cancelButton_Click");
			Assert.Equal("Close", cancelButton.Text);
		}

		[Fact]
		public void CloseAsksAndClosesOnYes() {
			Assert.Equal("Close", Get<Button>("cancelButton").Text);
			Answer(DialogResult.No);
			Click("cancelButton_Click");
			Assert.False(form.IsDisposed);
			Answer(DialogResult.Yes);
			Click("cancelButton_Click");
			// Closing a shown, non-modal form disposes it, so Yes is seen through IsDisposed.
			Assert.True(form.IsDisposed);
		}
	}
}
