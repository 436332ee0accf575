/*
 * Runs one update check and download from a single encoded argument, and turns every outcome into
 * a return code that Main prints on standard output and also uses as the exit code. Run goes
 * through its steps in a fixed order: decode the info, confirm the caller's mutex exists, check
 * the server for a newer version, get a token, get the file size, download while the caller stays
 * live, verify the size and MD5, then write the ini record. Any failing step returns at once with
 * its own code. On the download path, two lines reach standard output: the downloading code and
 * then the final one.
 */
using System;
using System.IO;
using System.Threading;
using Sollano.Update;

namespace ConsolePPUpdate
{
    /// <summary>
    /// The updater: started by Class_PPLiveUpdate with one encoded Class_Pojo_UpdateInfo. It
    /// reports each code as a line on standard output and exits with the last one.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // Printing here, after Run returns, means early returns and success are reported in
            // the same way.
            int code = Run(args);
            Console.WriteLine(code);
            return code;
        }

        static int Run(string[] args)
        {
            Class_Pojo_UpdateInfo info = null;
            try
            {
                // Any argument count other than one, or a Decode that throws, leaves info null, so
                // both end as the unknown-error code.
                info = args.Length == 1 ? Class_Pojo_UpdateInfo.Decode(args[0]) : null;
            }
            catch (Exception)
            {
            }
            if (info == null)
            {
                return Class_PPLiveUpdate.DEFINE_RETCODE_ERR_UNKNOW;
            }

            // The caller holds the mutex while it waits; this handle only proves it is there.
            MutexCheck caller = MutexCheck.Open(info.MutexString);
            if (caller == null)
            {
                return Class_PPLiveUpdate.DEFINE_RETCODE_ERR_APP_ABOUT;
            }
            caller.Close();

            Class_Update_Logic logic = new Class_Update_Logic();
            Class_Response_CheckUpd respObj = logic.DoCheckUpdate(info.ID, info.Version);
            if (respObj == null)
            {
                return Class_PPLiveUpdate.DEFINE_RETCODE_ERR_CANT_CONNECT_TO_SVR;
            }
            // The server answered but said "false" in any letter case; this is reported as busy
            // rather than as an error.
            if (respObj.ok.ToLower().CompareTo("false") == 0)
            {
                return Class_PPLiveUpdate.DEFINE_RETCODE_OK_SVRBUSY;
            }
            // Only a strictly newer server version continues; an equal version counts as no
            // update.
            if (!IsNewer(respObj.PPUpdVersion, info.Version))
            {
                return Class_PPLiveUpdate.DEFINE_RETCODE_OK_NOUPDATE;
            }

            Class_Response_Base tokenObj = logic.DoGetToken();
            if (tokenObj == null || tokenObj.ok.ToLower().CompareTo("true") != 0)
            {
                return Class_PPLiveUpdate.DEFINE_RETCODE_ERR_CANT_CONNECT_TO_SVR;
            }
            // For example, ID "PP" and version "123" give "PP_123.exe", which is both the server
            // name and the local name.
            string fName = string.Format("{0}_{1}.exe", info.ID, respObj.PPUpdVersion);
            // The size is kept so the downloaded file can be checked against it afterwards.
            long fileSize = logic.DoGetFileSize(tokenObj.id, fName);
            if (fileSize < 0)
            {
                return Class_PPLiveUpdate.DEFINE_RETCODE_ERR_CANT_CONNECT_TO_SVR;
            }

            // This is written before Run returns, so the caller sees it ahead of the final code.
            Console.WriteLine(Class_PPLiveUpdate.DEFINE_RETCODE_OK_DOWNLOADING);
            Directory.CreateDirectory(info.FilePath);
            // The path is joined by plain concatenation, so FilePath must end with a separator:
            // "C:\Upd\" + "PP_123.exe".
            string localFile = info.FilePath + fName;
            if (logic.DoDownloadFile_Start(tokenObj.id, fName, localFile) != 1)
            {
                return Class_PPLiveUpdate.DEFINE_RETCODE_ERR_UNKNOW;
            }
            // Polls every 100 ms until the download reports it has stopped, and aborts the
            // download if the caller is no longer live.
            while (logic.DoDownloadFile_CheckStop() != 1)
            {
                if (!caller.CheckLive())
                {
                    logic.DoDownloadFile_Stop();
                    return Class_PPLiveUpdate.DEFINE_RETCODE_ERR_APP_ABOUT;
                }
                Thread.Sleep(100);
            }

            string md5 = PPMisc.GetMD5(localFile);
            // If either the size or the hash differs, the file is deleted so that no unverified
            // file stays behind.
            if (PPMisc.GetFileSize(localFile) != fileSize || md5.CompareTo(respObj.PPMD5.ToLower()) != 0)
            {
                File.Delete(localFile);
                return Class_PPLiveUpdate.DEFINE_RETCODE_ERR_UNKNOW;
            }

            // Records the verified size, hash and version, with the memo as JSON; an empty list is
            // used when the server sent none.
            Class_Update_Ini iniObj = new Class_Update_Ini
            {
                m_FileSize = fileSize,
                m_MD5 = md5,
                m_Message = Class_PoJo_PPMemo_List.ToJsonString(respObj.PPMemo ?? new Class_PoJo_PPMemo_List()),
                m_Version = respObj.PPUpdVersion,
                m_OK = "true"
            };
            // This instance exists only to derive the ini file name from ID and FilePath.
            Class_PPLiveUpdate names = new Class_PPLiveUpdate { m_ID = info.ID, m_FilePath = info.FilePath };
            Class_Update_Ini.Set(names.GetIniFileName(), iniObj);
            return Class_PPLiveUpdate.DEFINE_RETCODE_OK_DOWNLOAD_OK;
        }

        /// <summary>Versions are digit strings ("123"); others compare as text.</summary>
        static bool IsNewer(string candidate, string current)
        {
            // "123" against "99" compares as numbers and is newer; as ordinal text it would lose,
            // because '1' sorts before '9'.
            if (long.TryParse(candidate, out long a) && long.TryParse(current, out long b))
            {
                return a > b;
            }
            return string.CompareOrdinal(candidate, current) > 0;
        }
    }
}
