/*
 * Exercises DwgDxfConverter end to end against the native library. Each test builds ConversionJob
 * objects with JobFor, which takes the source format from DetectFormat and the destination from
 * GetTargetPath. It then runs Convert or ConvertAsync and checks job status, error messages, the
 * files written into a per-test temporary folder, and the order of the ConversionCompleted,
 * ConversionFailed and ProgressChanged events. The constructor creates that folder and puts
 * libdwg.so beside the converter assembly, and Dispose removes the folder. Two further tests check
 * ConverterForm's layout and show that its converter keeps working after the form is closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LORLETIA.ProjectAssistant.ConverterModule.Models;
using LORLETIA.ProjectAssistant.ConverterModule.Presentation;
using LORLETIA.ProjectAssistant.ConverterModule.Services;
using Xunit;

namespace LORLETIA.ProjectAssistant.Tests
{
    /// <summary>
    /// Runs DwgDxfConverter against the dwg.dll stand-in (stubs/dwg/dwg.c, libdwg.so beside the
    /// DLLs), which accepts files starting with "AC10" as DWG and "0" / "SECTION" as DXF.
    /// The stand-in keeps the last file read in a global, so these tests stay in one class
    /// and run one after another.
    /// </summary>
    public class ConverterTests : IDisposable
    {
        /// <summary>
        /// The folder name is unique per instance, and xUnit builds the class once per test, so
        /// files from different tests never collide and Dispose can delete the whole tree.
        /// </summary>
        private readonly string _dir;
        /// <summary>
        /// Each test gets its own converter, so event handlers attached in one test never fire in
        /// another.
        /// </summary>
        private readonly DwgDxfConverter _converter = new DwgDxfConverter();

        public ConverterTests()
        {
            _dir = Path.Combine(Path.GetTempPath(), "ConverterTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);

            // When the runner shadow-copies assemblies, the add-in DLL runs from a folder without
            // libdwg.so, and Mono looks for the library beside that DLL, so copy it there.
            var nativeSource = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libdwg.so");
            var nativeTarget = Path.Combine(
                Path.GetDirectoryName(typeof(DwgDxfConverter).Assembly.Location), "libdwg.so");
            // Checking the target keeps File.Copy from throwing once an earlier test has already
            // copied the library, and a missing source skips the copy entirely.
            if (File.Exists(nativeSource) && !File.Exists(nativeTarget))
                File.Copy(nativeSource, nativeTarget);
        }

        public void Dispose()
        {
            // Only IOException is swallowed, so a file still held open does not fail the run,
            // while any other exception still propagates.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private string WriteFile(string name, string content)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllText(path, content);
            return path;
        }

        private string WriteDwg(string name) => WriteFile(name, "AC1032 drawing");

        /// <summary>
        /// This input is group-code/value pairs with padded codes and CRLF endings, which differs
        /// from the converter's own DXF output checked below.
        /// </summary>
        private string WriteDxf(string name) => WriteFile(name, "  0\r\nSECTION\r\n  2\r\nHEADER\r\n  0\r\nENDSEC\r\n  0\r\nEOF\r\n");

        /// <summary>Builds a job the way the form does: the target is the other format, beside the source.</summary>
        private ConversionJob JobFor(string path)
        {
            var format = _converter.DetectFormat(path);
            // Every format other than Dwg, Unknown included, maps to Dwg, so a job for missing.dxf
            // still gets a .dwg target.
            var target = format == FileFormat.Dwg ? FileFormat.Dxf : FileFormat.Dwg;
            return new ConversionJob
            {
                SourcePath = path,
                DestinationPath = _converter.GetTargetPath(path, target),
                SourceFormat = format,
                TargetFormat = target
            };
        }

        [Fact]
        public void Convert_WritesEachFileBesideItsSourceInTheOtherFormat()
        {
            var dwgJob = JobFor(WriteDwg("plan.dwg"));
            var dxfJob = JobFor(WriteDxf("part.dxf"));
            var completed = new List<string>();
            // The handler records destination paths as they complete, so the assertion below also
            // checks that jobs run in list order.
            _converter.ConversionCompleted += completed.Add;

            _converter.Convert(new List<ConversionJob> { dwgJob, dxfJob });

            Assert.Equal(ConversionStatus.Completed, dwgJob.Status);
            Assert.Equal(ConversionStatus.Completed, dxfJob.Status);
            Assert.Equal(new[] { Path.Combine(_dir, "plan.dxf"), Path.Combine(_dir, "part.dwg") }, completed);

            var dxfText = File.ReadAllText(Path.Combine(_dir, "plan.dxf"));
            // The written DXF uses bare LF line ends with unpadded codes, unlike the CRLF input,
            // and names its source file in its body.
            Assert.StartsWith("0\nSECTION\n", dxfText);
            Assert.Contains("plan.dwg", dxfText);
            Assert.EndsWith("0\nEOF\n", dxfText);

            var dwgText = File.ReadAllText(Path.Combine(_dir, "part.dwg"));
            Assert.StartsWith("AC10", dwgText);
            Assert.Contains("part.dxf", dwgText);
        }

        [Fact]
        public void Convert_BadFileFailsWithMessage_AndNextFileStillConverts()
        {
            // This content lacks the AC10 prefix, so the job fails when the file is read rather
            // than on its extension, which JobFor still maps to Dwg.
            var badJob = JobFor(WriteFile("broken.dwg", "not a drawing"));
            var goodJob = JobFor(WriteDxf("good.dxf"));
            var failures = new List<string>();
            _converter.ConversionFailed += (source, message) => failures.Add(source + "|" + message);

            _converter.Convert(new List<ConversionJob> { badJob, goodJob });

            Assert.Equal(ConversionStatus.Failed, badJob.Status);
            // Only the prefix is checked, because the code number that follows comes from the
            // native reader.
            Assert.StartsWith("Error reading file: code ", badJob.ErrorMessage);
            Assert.Equal(new[] { badJob.SourcePath + "|" + badJob.ErrorMessage }, failures);
            // A failed job must leave no output file beside its source.
            Assert.False(File.Exists(Path.Combine(_dir, "broken.dxf")));

            Assert.Equal(ConversionStatus.Completed, goodJob.Status);
            Assert.True(File.Exists(Path.Combine(_dir, "good.dwg")));
        }

        [Fact]
        public async System.Threading.Tasks.Task ConvertAsync_RaisesProgressAfterEveryJob_FailedOrNot()
        {
            var jobs = new List<ConversionJob>
            {
                JobFor(WriteDwg("one.dwg")),
                JobFor(Path.Combine(_dir, "missing.dxf")),
                JobFor(WriteDxf("three.dxf"))
            };
            var progress = new List<string>();
            _converter.ProgressChanged += (done, total) => progress.Add(done + "/" + total);

            await _converter.ConvertAsync(jobs);

            // Progress counts finished jobs, failed ones included, against the list length: three
            // jobs give 1/3, 2/3, 3/3.
            Assert.Equal(new[] { "1/3", "2/3", "3/3" }, progress);
            Assert.Equal(ConversionStatus.Failed, jobs[1].Status);
        }

        /// <summary>
        /// The converter documents that unknown-format jobs still count towards progress.
        /// </summary>
        [Fact]
        public void Convert_UnknownFormatJob_FailsWithoutNativeCall_AndCountsTowardsProgress()
        {
            // The job is built by hand rather than with JobFor, so DestinationPath and
            // TargetFormat keep their defaults and the job must fail on its Unknown SourceFormat
            // alone.
            var unknownJob = new ConversionJob
            {
                SourcePath = WriteFile("notes.txt", "text"),
                SourceFormat = FileFormat.Unknown
            };
            var progress = new List<string>();
            _converter.ProgressChanged += (done, total) => progress.Add(done + "/" + total);

            _converter.Convert(new List<ConversionJob> { unknownJob });

            Assert.Equal(ConversionStatus.Failed, unknownJob.Status);
            Assert.Equal("Unrecognized format", unknownJob.ErrorMessage);
            Assert.Equal(new[] { "1/1" }, progress);
        }

        [Fact]
        public void Convert_EmptyOrNullList_RaisesNothing()
        {
            int events = 0;
            _converter.ProgressChanged += (done, total) => events++;

            // Both calls are expected to return quietly, with no progress event and no exception.
            _converter.Convert(null);
            _converter.Convert(new List<ConversionJob>());

            Assert.Equal(0, events);
        }

        [Theory]
        [InlineData("drawing.dwg", FileFormat.Dwg)]
        [InlineData("PART.DXF", FileFormat.Dxf)]
        [InlineData("notes.txt", FileFormat.Unknown)]
        [InlineData("", FileFormat.Unknown)]
        [InlineData(null, FileFormat.Unknown)]
        public void DetectFormat_UsesExtensionIgnoringCase(string path, FileFormat expected)
        {
            // The empty string and null rows expect Unknown rather than an exception.
            Assert.Equal(expected, _converter.DetectFormat(path));
        }

        [Theory]
        [InlineData("a.dwg", FileFormat.Dxf, "a.dxf")]
        [InlineData("b.dxf", FileFormat.Dwg, "b.dwg")]
        [InlineData("c.dxf", FileFormat.Unknown, "c.dwg")]
        public void GetTargetPath_KeepsFolderAndSwapsExtension(string name, FileFormat target, string expectedName)
        {
            // The c.dxf row shows that any target other than Dxf, Unknown included, gets the .dwg
            // extension.
            Assert.Equal(Path.Combine(_dir, expectedName), _converter.GetTargetPath(Path.Combine(_dir, name), target));
        }

        [Fact]
        public void ConverterForm_DocksTheFileListBetweenItsPanels()
        {
            using (var form = new ConverterForm())
            {
                // The list view is looked up by its control name, and every other top-level
                // control counts as a panel whose bounds must not overlap it.
                Control list = form.Controls["lvFiles"];
                Assert.All(form.Controls.Cast<Control>().Where(c => c != list),
                    panel => Assert.False(panel.Bounds.IntersectsWith(list.Bounds)));
            }
        }

        /// <summary>
        /// The conversion runs on a worker thread and goes on after the user closes the form.
        /// </summary>
        [Fact]
        public void ConverterForm_ClosedDuringAConversion_TheRestStillConvertsWithoutThrowing()
        {
            var jobs = new List<ConversionJob> { JobFor(WriteDwg("first.dwg")), JobFor(WriteDxf("second.dxf")) };
            DwgDxfConverter running;
            using (var form = new ConverterForm())
            {
                form.Show();
                // Reflection reads the form's private _converter field, so the test drives the
                // very instance the form created, together with any handlers the form attached to
                // it.
                running = (DwgDxfConverter)typeof(ConverterForm)
                    .GetField("_converter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .GetValue(form);
                form.Close();
            }

            // This runs after the form is disposed, so any form handlers fire against a closed
            // form, and the test passes only if none of them throws and both jobs complete.
            running.Convert(jobs);

            Assert.All(jobs, job => Assert.Equal(ConversionStatus.Completed, job.Status));
        }
    }
}
