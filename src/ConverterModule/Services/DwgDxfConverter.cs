/*
 * Converts CAD files between DWG and DXF by calling a native library through P/Invoke. A caller
 * builds ConversionJob entries, can use DetectFormat to classify a source path and GetTargetPath
 * to derive the output path, and then passes the list to Convert or ConvertAsync. For each job,
 * the read function for the source format is called first and the write function for the target
 * format second. The write call gets only a path, so it depends on what the read left inside the
 * library. Each outcome is stored on the job and reported through the three events.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using LORLETIA.ProjectAssistant.ConverterModule.Models;

namespace LORLETIA.ProjectAssistant.ConverterModule.Services
{
    public class DwgDxfConverter
    {
        /// <summary>
        /// Every native entry point returns an int status, and Convert counts only 0 as success;
        /// any other value becomes an exception message that includes the code.
        /// </summary>
        [DllImport("dwg.dll", CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        private static extern int dwg_read_file(string filename);

        [DllImport("dwg.dll", CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        private static extern int dwg_write_file(string filename, int version);

        [DllImport("dwg.dll", CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        private static extern int dxf_read_file(string filename);

        [DllImport("dwg.dll", CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        private static extern int dxf_write_file(string filename);

        /// <summary>
        /// Arguments are (jobs handled so far, total jobs) and the event is raised once per job
        /// whether that job succeeded or failed.
        /// </summary>
        public event Action<int, int> ProgressChanged;
        /// <summary>
        /// Receives the destination path of a job that both read and wrote with status 0.
        /// </summary>
        public event Action<string> ConversionCompleted;
        /// <summary>
        /// Receives the job's source path and the error text that was stored in its ErrorMessage.
        /// </summary>
        public event Action<string, string> ConversionFailed;

        public FileFormat DetectFormat(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) return FileFormat.Unknown;
            // Lowercasing lets ".DWG" and ".Dxf" match; a path with no extension gives an empty
            // string and falls to Unknown.
            var extension = System.IO.Path.GetExtension(filePath).ToLowerInvariant();

            switch (extension)
            {
                case ".dwg": return FileFormat.Dwg;
                case ".dxf": return FileFormat.Dxf;
                default: return FileFormat.Unknown;
            }
        }

        public string GetTargetPath(string sourcePath, FileFormat targetFormat)
        {
            var directory = System.IO.Path.GetDirectoryName(sourcePath);
            var fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(sourcePath);
            // Any target other than Dxf, including Unknown, gets ".dwg"; for example
            // "C:\jobs\part.dwg" with Dxf becomes "C:\jobs\part.dxf" in the same folder.
            var newExtension = targetFormat == FileFormat.Dxf ? ".dxf" : ".dwg";
            return System.IO.Path.Combine(directory, fileNameWithoutExtension + newExtension);
        }

        public async Task ConvertAsync(List<ConversionJob> jobs)
        {
            // Runs the synchronous loop on a thread-pool thread, so every event handler is called
            // on that thread and not on the caller's.
            await Task.Run(() => Convert(jobs));
        }

        public void Convert(List<ConversionJob> jobs)
        {
            // A null or empty list returns without raising any event.
            if (jobs == null || jobs.Count == 0)
            {
                return;
            }

            // Each job gets its own try/catch, so one failing job is recorded and the loop moves
            // on to the next.
            for (int i = 0; i < jobs.Count; i++)
            {
                var job = jobs[i];
                try
                {
                    // Unknown sources skip the native calls; progress is raised here because
                    // continue bypasses the call at the end of the loop.
                    if (job.SourceFormat == FileFormat.Unknown)
                    {
                        job.Status = ConversionStatus.Failed;
                        job.ErrorMessage = "Unrecognized format";
                        ConversionFailed?.Invoke(job.SourcePath, job.ErrorMessage);
                        ProgressChanged?.Invoke(i + 1, jobs.Count);
                        continue;
                    }

                    job.Status = ConversionStatus.Converting;

                    // Read the source file
                    int readResult = ConvertToTemporaryFormat(job.SourcePath, job.SourceFormat);
                    // A non-zero read status is thrown and caught in the catch below, which
                    // records it the same way as any other exception.
                    if (readResult != 0)
                    {
                        throw new InvalidOperationException($"Error reading file: code {readResult}");
                    }

                    // Write to the target file
                    int writeResult = ConvertFromTemporaryFormat(job.DestinationPath, job.TargetFormat);
                    // A target format of Unknown reaches this check as -1, so the job fails with
                    // "code -1".
                    if (writeResult != 0)
                    {
                        throw new InvalidOperationException($"Error writing file: code {writeResult}");
                    }

                    job.Status = ConversionStatus.Completed;
                    ConversionCompleted?.Invoke(job.DestinationPath);
                }
                catch (Exception ex)
                {
                    job.Status = ConversionStatus.Failed;
                    job.ErrorMessage = ex.Message;
                    ConversionFailed?.Invoke(job.SourcePath, ex.Message);
                }

                // For the second of four jobs this reports (2, 4).
                ProgressChanged?.Invoke(i + 1, jobs.Count);
            }
        }

        private int ConvertToTemporaryFormat(string filePath, FileFormat format)
        {
            switch (format)
            {
                case FileFormat.Dwg:
                    return dwg_read_file(filePath);
                case FileFormat.Dxf:
                    return dxf_read_file(filePath);
                default:
                    // Returning -1 for any other format makes Convert treat it as a read failure.
                    return -1;
            }
        }

        private int ConvertFromTemporaryFormat(string filePath, FileFormat format)
        {
            switch (format)
            {
                case FileFormat.Dwg:
                    // DWG output is written with the same fixed version argument for every job.
                    return dwg_write_file(filePath, 24);
                case FileFormat.Dxf:
                    return dxf_write_file(filePath);
                default:
                    return -1;
            }
        }
    }
}
