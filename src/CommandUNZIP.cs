/*
 * Extracts the zip archive named by the first parameter into the target's source root, overwriting
 * existing files without asking. The library's per-entry events are turned into command progress.
 * Anything thrown while reading or extracting reaches Command.Execute, which logs it and returns
 * an error code.
 */
using System.Diagnostics;
using Ionic.Zip;

namespace OSLoader
{
    public class CommandUNZIP : Command
    {
        protected override ExecRetCode DoExecute()
        {
            var clsRetCode = new ExecRetCode(ExecRetCode.Code.eSUCCESS);

            // No relative-path fixup is applied, so the archive path is used exactly as given.
            string strZipFile = GetParam(0, FixupMode.eNO_FIXUP);
            string strExtractFolder = Target.GetSourceRoot();

            using(ZipFile clsZipFile = ZipFile.Read(strZipFile))
            {
                clsZipFile.ExtractProgress += ExtractProgress;
                clsZipFile.ExtractAll(strExtractFolder, ExtractExistingFileAction.OverwriteSilently);
                clsZipFile.ExtractProgress -= ExtractProgress;
            }

            return clsRetCode;
        }

        void ExtractProgress(object clsSender, ExtractProgressEventArgs clsEventArgs)
        {
            if (clsEventArgs.EventType == ZipProgressEventType.Extracting_BeforeExtractEntry)
            {
                Trace.WriteLine(string.Format("Extracting {0} of {1} - {2}",
                    (clsEventArgs.EntriesExtracted + 1),
                    clsEventArgs.EntriesTotal,
                    clsEventArgs.CurrentEntry));

                // The percentage counts entries finished before this one, so the third of four
                // entries reports 2 / 4 * 100 = 50.
                OnSetProgress((int)((double)clsEventArgs.EntriesExtracted / clsEventArgs.EntriesTotal * 100),
                    clsEventArgs.CurrentEntry.ToString());
            }
        }
    }
}
