/*
 * Compresses DICOM files by running an external command-line tool named by the caller, passing it
 * the input path and the output path. Run waits up to 30 seconds for the tool to finish. It
 * reduces every outcome to 0 (the tool exited with code 0) or -1 (a timeout, a nonzero exit code,
 * or an exception while starting or waiting).
 */
using System;
using System.Diagnostics;

namespace Mivotix.Dicom.Data
{
    /// <summary>
    /// DICOM文件压缩（运行DCMTK的dcmcrle / dcmcjpeg）
    /// </summary>
    public class DcmEncoder
    {
        public DcmEncoder()
        {
        }

        /// <summary>
        /// RLE无损压缩。正常返回0
        /// </summary>
        public int crle(string inputFile, string outPutFile)
        {
            return Run("dcmcrle", inputFile, outPutFile);
        }

        /// <summary>
        /// JPEG无损压缩（dcmcjpeg的默认设定）。输入与输出可以是同一文件。正常返回0
        /// </summary>
        public int cjpeg(bool ExeCall, string inputFile, string outPutFile, int p1, int p2, int p3)
        {
            return Run("dcmcjpeg", inputFile, outPutFile);
        }

        private static int Run(string FileName, string inputFile, string outPutFile)
        {
            try
            {
                int MaxRunTime = 30000;
                ProcessStartInfo startInfo = new ProcessStartInfo(FileName);
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardError = true;
                startInfo.CreateNoWindow = true;
                // Each path is wrapped in double quotes so that paths containing spaces reach the
                // tool as single arguments.
                startInfo.Arguments = "\"" + inputFile + "\" \"" + outPutFile + "\"";
                using (Process p = Process.Start(startInfo))
                {
                    // Standard error is redirected and drained asynchronously, so the child cannot
                    // stall on a full pipe while this thread waits.
                    p.StandardError.ReadToEndAsync();
                    if (!p.WaitForExit(MaxRunTime))    //最多执行30秒.
                    {
                        // On timeout the process is killed and the call reports failure rather
                        // than waiting longer.
                        p.Kill();
                        return -1;
                    }
                    // Any nonzero exit code maps to -1, so callers cannot tell different tool
                    // errors apart.
                    return p.ExitCode == 0 ? 0 : -1;
                }
            }
            catch
            {
                return -1;
            }
        }
    }
}
