/*
 * Provides a window that converts selected DWG files to DXF and DXF files to DWG. Picking files
 * builds one ConversionJob per recognised file plus a matching list row. Convert hands the whole
 * job list to DwgDxfConverter, whose progress, completed and failed events update the progress
 * bar, the label and the row colours. Controls are looked up by name rather than kept in fields,
 * so the names set in InitializeComponent must stay unchanged.
 */
using LORLETIA.ProjectAssistant.ConverterModule.Models;
using LORLETIA.ProjectAssistant.ConverterModule.Services;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace LORLETIA.ProjectAssistant.ConverterModule.Presentation
{
    public class ConverterForm : Form
    {
        private DwgDxfConverter _converter;
        /// <summary>
        /// Jobs are kept in the same order as the list rows, so a job's index in this list is also
        /// its row index.
        /// </summary>
        private List<ConversionJob> _jobs;
        /// <summary>
        /// Set while a conversion runs, so a second click cannot start another one.
        /// </summary>
        private bool _isConverting = false;

        public ConverterForm()
        {
            InitializeComponent();

            _converter = new DwgDxfConverter();
            _jobs = new List<ConversionJob>();

            _converter.ProgressChanged += Converter_ProgressChanged;
            _converter.ConversionCompleted += Converter_ConversionCompleted;
            _converter.ConversionFailed += Converter_ConversionFailed;
        }

        /// <summary>
        /// Builds the controls in code. lvFiles is added directly to the form, while the progress
        /// bar, label and Convert button sit in pnlBottom, which is why later lookups go through
        /// pnlBottom.
        /// </summary>
        private void InitializeComponent()
        {
            var topPanel = new Panel { Dock = DockStyle.Top, Height = 50, Padding = new Padding(10) };
            var btnSelectFiles = new Button { Text = "Select Files", Width = 150, Left = 10, Top = 10 };
            btnSelectFiles.Click += BtnSelectFiles_Click;
            topPanel.Controls.Add(btnSelectFiles);

            var lvFiles = new ListView
            {
                Name = "lvFiles",
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                GridLines = true
            };
            lvFiles.Columns.Add("File", 250);
            lvFiles.Columns.Add("Source", 80);
            lvFiles.Columns.Add("Target", 80);
            lvFiles.Columns.Add("Status", 100);

            var bottomPanel = new Panel { Name = "pnlBottom", Dock = DockStyle.Bottom, Height = 70, Padding = new Padding(10) };
            var progressBar = new ProgressBar { Name = "pbProgress", Left = 10, Top = 10, Width = 300, Height = 20 };
            var lblProgress = new Label { Name = "lblProgress", Left = 10, Top = 35, Text = "Ready" };
            var btnConvert = new Button { Text = "Convert", Left = 320, Top = 10, Width = 100, Enabled = false };
            btnConvert.Name = "btnConvert";
            btnConvert.Click += BtnConvert_Click;
            bottomPanel.Controls.AddRange(new Control[] { progressBar, lblProgress, btnConvert });

            Controls.AddRange(new Control[] { lvFiles, topPanel, bottomPanel });
            Text = "DWG ↔ DXF Converter";
            Width = 600;
            Height = 500;
            StartPosition = FormStartPosition.CenterScreen;
        }

        private void BtnSelectFiles_Click(object sender, EventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Filter = "CAD Files (*.dwg;*.dxf)|*.dwg;*.dxf|DWG Files (*.dwg)|*.dwg|DXF Files (*.dxf)|*.dxf|All Files (*.*)|*.*",
                Title = "Select files to convert",
                Multiselect = true
            };

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                LoadFiles(dialog.FileNames);
            }
        }

        private void LoadFiles(string[] filePaths)
        {
            // Each new selection replaces the previous jobs and rows instead of adding to them.
            _jobs.Clear();
            var lvFiles = Controls["lvFiles"] as ListView;
            lvFiles.Items.Clear();

            foreach (var path in filePaths)
            {
                var format = _converter.DetectFormat(path);
                // Files whose format is Unknown are skipped, so they get neither a job nor a row,
                // which keeps both lists aligned.
                if (format != FileFormat.Unknown)
                {
                    // Dwg sources target Dxf, and any other recognised format targets Dwg.
                    var targetFormat = format == FileFormat.Dwg ? FileFormat.Dxf : FileFormat.Dwg;
                    var target = _converter.GetTargetPath(path, targetFormat);
                    var job = new ConversionJob
                    {
                        SourcePath = path,
                        DestinationPath = target,
                        SourceFormat = format,
                        TargetFormat = targetFormat,
                        Status = ConversionStatus.Pending
                    };
                    _jobs.Add(job);

                    var item = new ListViewItem(new[]
                    {
                        Path.GetFileName(path),
                        format.ToString().ToUpper(),
                        targetFormat.ToString().ToUpper(),
                        "Pending"
                    });
                    lvFiles.Items.Add(item);
                }
            }

            // Convert is enabled only when at least one file was recognised.
            var btnConvert = Controls["pnlBottom"]?.Controls["btnConvert"] as Button;
            if (btnConvert != null)
                btnConvert.Enabled = _jobs.Count > 0;
        }

        private async void BtnConvert_Click(object sender, EventArgs e)
        {
            if (_isConverting || _jobs.Count == 0) return;

            _isConverting = true;
            var btnConvert = Controls["pnlBottom"]?.Controls["btnConvert"] as Button;
            if (btnConvert != null)
                btnConvert.Enabled = false;

            // Maximum is set to the job count, so the current value from ProgressChanged, which is
            // assigned directly to Value, is measured against the number of jobs.
            var progressBar = Controls["pnlBottom"]?.Controls["pbProgress"] as ProgressBar;
            if (progressBar != null)
                progressBar.Maximum = _jobs.Count;

            // After the await, the rest of the method resumes on the UI thread, so the button can
            // be re-enabled directly.
            await _converter.ConvertAsync(_jobs);

            _isConverting = false;
            if (btnConvert != null)
                btnConvert.Enabled = true;
        }

        private void Converter_ProgressChanged(int current, int total)
        {
            // Invoke runs the update on the UI thread and waits for it, since the converter may
            // raise this event from its worker thread.
            Invoke(new Action(() =>
            {
                var progressBar = Controls["pnlBottom"]?.Controls["pbProgress"] as ProgressBar;
                var lblProgress = Controls["pnlBottom"]?.Controls["lblProgress"] as Label;
                if (progressBar != null)
                    progressBar.Value = current;
                if (lblProgress != null)
                    lblProgress.Text = $"Processing... {current}/{total}";
            }));
        }

        private void Converter_ConversionCompleted(string destPath)
        {
            Invoke(new Action(() =>
            {
                var lvFiles = Controls["lvFiles"] as ListView;
                // The row is found by matching the destination path against the jobs; the fourth
                // column is Status. With duplicate paths, the first matching job's row is the one
                // marked.
                var job = _jobs.FirstOrDefault(j => j.DestinationPath == destPath);
                if (job != null && lvFiles != null)
                {
                    int index = _jobs.IndexOf(job);
                    if (index >= 0 && index < lvFiles.Items.Count)
                    {
                        lvFiles.Items[index].SubItems[3].Text = "✓ Done";
                        lvFiles.Items[index].BackColor = Color.LightGreen;
                    }
                }
            }));
        }

        private void Converter_ConversionFailed(string sourcePath, string errorMessage)
        {
            Invoke(new Action(() =>
            {
                var lvFiles = Controls["lvFiles"] as ListView;
                // Failures are matched by source path instead; the Status column shows the error
                // text and the row turns light coral.
                var job = _jobs.FirstOrDefault(j => j.SourcePath == sourcePath);
                if (job != null && lvFiles != null)
                {
                    int index = _jobs.IndexOf(job);
                    if (index >= 0 && index < lvFiles.Items.Count)
                    {
                        lvFiles.Items[index].SubItems[3].Text = $"✗ Error: {errorMessage}";
                        lvFiles.Items[index].BackColor = Color.LightCoral;
                    }
                }
            }));
        }

        protected override void Dispose(bool disposing)
        {
            // A conversion may still be running on the worker thread after the form is closed;
            // it goes on converting, but its events no longer reach the disposed form.
            if (disposing)
            {
                _converter.ProgressChanged -= Converter_ProgressChanged;
                _converter.ConversionCompleted -= Converter_ConversionCompleted;
                _converter.ConversionFailed -= Converter_ConversionFailed;
            }

            base.Dispose(disposing);
        }
    }
}
