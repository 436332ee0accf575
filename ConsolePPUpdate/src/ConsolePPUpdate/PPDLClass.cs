/*
 * Talks to an update server. The request strings are encrypted with the xxtea hex encoder and
 * added to a base URL, and the JSON replies are parsed into small data classes. Class_Update_Logic
 * reads the base URL from an ini file next to the assembly. Its expected order is check for an
 * update, get a token, optionally ask the file size, start a background download, then poll it or
 * stop it. Class_Fun_Post carries that download: the caller thread and the worker thread share a
 * stop request and a finished marker, both guarded by one lock. The same namespace also holds an
 * ini wrapper over the kernel32 profile functions, a named-mutex helper for detecting a live
 * instance, and assorted parsing and file helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Threading;

using System.Runtime.InteropServices;

namespace ConsolePPUpdate
{

/**************************************************************************************/

	public class Class_Fun_Post
	{
	    /// <summary>
	    /// Guards m_ThreadEndFlag and m_ThreadEnded, which the caller thread and the download
	    /// thread both read and write.
	    /// </summary>
	    object thisLock = new object();

		/// <summary>
		/// Base URL. Every request appends the encrypted parameter string straight onto it, so it
		/// must end where that encoded value belongs, such as after a query key and '='.
		/// </summary>
		public string m_Url = "";
		string m_Thread_LocalFile = "";
		string m_Thread_ParamStr = "";
		/// <summary>
		/// 0 while a background download runs and 1 once StartFunction has returned from
		/// DoDownload.
		/// </summary>
		int m_ThreadEnded = 1;


		/// <summary>
		/// Sends a POST to the base URL plus the encrypted paramStr, optionally with postDatas as
		/// the body, and returns the response text. The result is "" when encryption yields nothing
		/// or when any exception occurs, including the WebException raised for an error status.
		/// </summary>
		public string DoPost( string paramStr , byte[] postDatas)
		{
			string sUrl = "";
			string sPost = "";
			string data = "";
			
			// An empty paramStr or an empty key encrypts to "", so no request is sent and "" is
			// returned.
			sPost = Class_Fun_URLEncode.Encode(paramStr);
			if (sPost.Length > 0)
			{
			    sUrl =  m_Url + sPost;
				try
				{
					HttpWebRequest request; 
					Stream dataStream; 
					string responseFromServer = null; 
					 
					request = WebRequest.Create( sUrl ) as HttpWebRequest; 
					request.Method = "POST"; 
					request.KeepAlive = true; 
					request.ContentType = "application/x-www-form-urlencoded"; 
					request.ContentLength = 0; 
                    if ( postDatas != null )
                    {
					    using ( dataStream = request.GetRequestStream() ) 
                        {
                            dataStream.Write( postDatas, 0, postDatas.Length); 
                        }
                    }
					using ( WebResponse response = request.GetResponse() ) { 
                        StreamReader reader = new StreamReader( response.GetResponseStream() );   //创建StreamReader对象来读取流
                        responseFromServer = reader.ReadToEnd();             //读取返回内容并存储于responseFromServer
                        reader.Close();  											   //依次关闭对象释放资源
						data = responseFromServer; 
					} 
				}
				catch ( Exception err )
				{
				}
			}
			return data;
		}

		/// <summary>
		/// Returns 1 when DownloadFile completes without throwing and 0 otherwise. iThreadFlag 1
		/// makes the copy loop obey the stop flag.
		/// </summary>
		public int DoDownload(string paramStr, string localFile  , int iThreadFlag = 0)
		{
			string sUrl = "";
			string sPost = "";
			int ret = 0;
			
			sPost = Class_Fun_URLEncode.Encode(paramStr);
			if (sPost.Length > 0)
			{
			    sUrl =  m_Url + sPost;
				try
				{
    			    DownloadFile( sUrl , localFile , iThreadFlag  );
					ret = 1;
				}
				catch ( Exception err )
				{
				}
			}
			return ret;
		}

        /// <summary>
        /// Runs DoDownload on a new thread and returns 1, or returns 0 if a thread was ever started
        /// on this instance. m_Open is never reset, so each download needs a fresh instance, as
        /// DoDownloadFile_Start gets from GetPost. The arguments go into fields because the thread
        /// start receives only the instance.
        /// </summary>
        public int DoDownload_Thread_Start(string paramStr , string localFile )
        {
            
                if ( m_Open == 0 )
                    {
                        // The stop flag is cleared and the inputs are stored before Start, so the
                        // new thread begins with current values.
                        this.m_ThreadEndFlag = 0;
                        m_Thread_ParamStr = paramStr;
                        m_Thread_LocalFile = localFile;
                        m_ThreadEnded = 0; 
	
                        m_Thread = new Thread(new ParameterizedThreadStart( Class_Fun_Post.StartFunction)); 
                        m_Thread.Start(this);
                        m_Open = 1;
                        return 1;

                    }
            return 0;
        }

        /// <summary>
        /// Returns 1 only when a thread was started and has set m_ThreadEnded. Returns 0 while it
        /// is still running or if none was started.
        /// </summary>
        public int DoDownload_Thread_CheckStop()
        {
                if ( m_Open == 1 )
                    {
                        Int32 iRetVal = 0;
                        lock (thisLock)
                        {
                            iRetVal = m_ThreadEnded;
                        }
                        if ( iRetVal == 1 )
                        {
                            return 1;
                        }
                    }
            return 0;
        }

        /// <summary>
        /// Requests a stop, then blocks, polling once a second until the thread reports it has
        /// ended. The copy loop checks the flag only after a read completes, so the wait lasts at
        /// least until the current read returns. Always returns 0.
        /// </summary>
        public int DoDownload_Thread_Stop()
        {
                if ( m_Open == 1 )
                    {
                        lock (thisLock)
                        {
                            m_ThreadEndFlag = 1;
                        }
                        while(true)
                        {
                            Int32 iRetVal = 0;
                            lock(thisLock )
                            {
                                iRetVal = m_ThreadEnded;
                            }
                            if ( iRetVal == 1 )
                            {
                                break;
                            }
                            Thread.Sleep(1000);
                        }
                    }
            return 0;
        }
        
        
        /// <summary>
        /// Returns the size reported for the encrypted request, or -1 when encryption yields "" or
        /// the HEAD request fails.
        /// </summary>
        public long DoGetFileSize(string paramStr )
        {
			string sUrl = "";
			string sPost = "";
			long ret = -1;
			
			sPost = Class_Fun_URLEncode.Encode(paramStr);
			if (sPost.Length > 0)
			{
			    sUrl =  m_Url + sPost;
				try
				{
    			    ret = GetFileSize( sUrl );
				}
				catch ( Exception err )
				{
				}
			}
			return ret;
        }
        
		/// <summary>
		/// Downloads into sDestinationPath and resumes when possible. If the file already holds N
		/// bytes (N &gt; 0), it is opened for append and a Range starting at N is requested. For
		/// example, 5000 bytes on disk lead to a request for bytes 5000 onward. Exceptions reach
		/// DoDownload, and the file stream is disposed in the finally block either way.
		/// </summary>
		void DownloadFile( string sSourceURL , string sDestinationPath , int iThreadFlag = 0 )
		{
	        // Each read asks for up to 1,024,000 bytes.
	        const int bufferSize = 1024 * 1000;
	        long startPoint = 0;
	        // An existing but empty file gives startPoint 0 and is recreated rather than appended
	        // to.
	        if ( System.IO.File.Exists(sDestinationPath) )
	        {
                System.IO.FileInfo fInfo = new System.IO.FileInfo( sDestinationPath );
                startPoint = fInfo.Length;
	        }
	
	        FileStream fileStream;
	        if (startPoint > 0)
	        {
	          fileStream = new FileStream( sDestinationPath, System.IO.FileMode.Append , FileAccess.Write, FileShare.ReadWrite);
	        }
	        else
	        {
		        fileStream = new FileStream( sDestinationPath, System.IO.FileMode.Create , FileAccess.Write, FileShare.ReadWrite);
	        }
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sSourceURL);
                request.KeepAlive = true;// Connection: Keep-Alive
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.3; WOW64; rv:36.0) Gecko/20100101 Firefox/36.0";
                if (startPoint > 0)
                {
                    request.AddRange(startPoint);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    if (startPoint > 0 && response.StatusCode != HttpStatusCode.PartialContent)
                    {
                        // The server sent the whole file, not the rest of it: write it from the start.
                        fileStream.Dispose();
                        fileStream = new FileStream( sDestinationPath, System.IO.FileMode.Create , FileAccess.Write, FileShare.ReadWrite);
                    }

                    int iRead;
                    byte[] buffer = new byte[bufferSize];
                    // Stays 0 when iThreadFlag is 0, so a foreground download always reads to the
                    // end of the stream.
                    Int32 iThreadEndFlag = 0;
                    while ((iRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                          if ( iThreadFlag == 1 )
                          {
                                lock(thisLock )
                                {
                                    iThreadEndFlag = m_ThreadEndFlag ;
                                }
                            }
                            // The chunk just read is written before the stop flag is acted on, so
                            // a stopped download keeps every byte received and a later call
                            // resumes after them.
                            fileStream.Write(buffer, 0, iRead);
                        if ( iThreadEndFlag == 1 )
                        {
                            break;
                        }
                    }
                }
            }
            finally
            {
                fileStream.Dispose();
            }
		}


		/// <summary>
		/// Sends a HEAD request to an already built URL and returns its Content-Length. The result
		/// is -1 when the header is missing or unparseable or when the request throws.
		/// </summary>
		public static long GetFileSize( string mEncUrl )
		{
			long iRetVal = -1;
			try
			{
				System.Net.WebRequest webRequest = System.Net.WebRequest.Create(mEncUrl);
				webRequest.Method = "HEAD";

				using (System.Net.WebResponse webResponse = webRequest.GetResponse())
				{
					long fileSize = 0; 


					if (long.TryParse(webResponse.Headers.Get("Content-Length"), out fileSize))
					{
						iRetVal = fileSize;
					}
				}
				
			}
			catch ( System.Exception err )
			{
			}
			return iRetVal;
		}

		/// <summary>
		/// Set to 1 when the first thread starts and never cleared; it gates all three thread
		/// methods.
		/// </summary>
		int m_Open;
		/// <summary>
		/// Stop request read by DownloadFile under thisLock; 1 breaks the copy loop after the
		/// current chunk.
		/// </summary>
		int m_ThreadEndFlag;

        Thread m_Thread;

        public static Class_Fun_Post GetPost(string url )
        {
            Class_Fun_Post oneP = new Class_Fun_Post();

            oneP.m_Url = url;
            return oneP;
        }

        /// <summary>
        /// Thread entry point. DoDownload catches its own exceptions, so m_ThreadEnded is set
        /// whether the download succeeded or failed, and CheckStop and Stop can always see the end.
        /// </summary>
        private static void StartFunction(object oneObj)
        {
            Class_Fun_Post post = (Class_Fun_Post)oneObj;

            post.DoDownload( post.m_Thread_ParamStr , post.m_Thread_LocalFile , 1 );
                  lock (post.thisLock)
                  {
                        post.m_ThreadEnded = 1;
                        
                  }
            
        }


	}
    
/**************************************************************************************/

	public class Class_Fun_URLEncode
	{
		/// <summary>
		/// Key for every request string and for the data field of check-update replies; the server
		/// must use the same key.
		/// </summary>
		static string DEF_PPXXTeaEncodeKey = "YOUR_URL_ENCODE_KEY";

		/// <summary>
		/// Returns the encrypted UTF-8 bytes of inputString as uppercase hex.
		/// </summary>
		static public string Encode( string inputString )
		{
			return Sollano.Encrypt.xxtea.Encrypt_Hex( inputString , DEF_PPXXTeaEncodeKey );
		}

		/// <summary>
		/// Returns "" when inputString is not valid hex or when the decrypted length word does not
		/// fit the data.
		/// </summary>
		static public string Decode( string inputString )
		{
			return Sollano.Encrypt.xxtea.Decrypt_Hex( inputString , DEF_PPXXTeaEncodeKey );
		}
	}


/**************************************************************************************/

	public class Class_PoJo_PPMemo
	{
	    public string language = "";
        public string language_code = "";
        public string memo = "";
        
        
	}



	public class Class_PoJo_PPMemo_List
	{
	    public List<Class_PoJo_PPMemo> datas = new List<Class_PoJo_PPMemo>();
	    
		static public string ToJsonString( Class_PoJo_PPMemo_List oneObj )
		{
            return Newtonsoft.Json.JsonConvert.SerializeObject(oneObj , Newtonsoft.Json.Formatting.None );
		}

		static public Class_PoJo_PPMemo_List ToObject(string oneStr)
		{
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Class_PoJo_PPMemo_List>(oneStr);
		}

        
        /// <summary>
        /// Looks for a case-insensitive match of lCode against the language field, not
        /// language_code. The first match wins, and "" is returned when nothing matches.
        /// </summary>
        public String GetByLanguage( string lCode )
        {
            for( int i=0;i < this.datas.Count;i++)
            {
                if ( this.datas[i].language.ToLower().CompareTo( lCode.ToLower()) == 0 )
                {
                    return this.datas[i].memo;
                }
            }
            return "";
        }
	}





/**************************************************************************************/
	public class Class_Pojo_UpdateInfo
	{
        /// <summary>
        /// Progress codes stored in Status, running from 0 (none) to 5 (download finished).
        /// </summary>
        static public int STATUS_NONE         = 0;
		static public int STATUS_INIT         = 1;
		static public int STATUS_INIT_OK      = 2;
		static public int STATUS_CHECKUPD     = 3;
		static public int STATUS_DOWNLOADING  = 4;
		static public int STATUS_DOWNLOAD_OK  = 5;


		public string MutexString = "";
		public string ID = "";
		public string Version = "";
		public string FilePath = "";
		public int Status = STATUS_NONE;

        /// <summary>
        /// Key for the Base64 form produced by Encode and read by Decode.
        /// </summary>
        static string DEF_ENCODE_DECODE_KEY = "YOUR_UPDATE_INFO_KEY";


		/// <summary>
		/// Returns null when jsonStr is not valid JSON for this type.
		/// </summary>
		static public Class_Pojo_UpdateInfo GetFromJson( string jsonStr )
		{
			Class_Pojo_UpdateInfo oneObj = null;

			try 
			{
                oneObj = Newtonsoft.Json.JsonConvert.DeserializeObject<Class_Pojo_UpdateInfo>(jsonStr);
			}
			catch
			{
			}
			return oneObj;
		}
		/// <summary>
		/// Base64, then xxtea decryption, then JSON. Only the JSON step is inside the try, so an
		/// exception from the Base64 decoding reaches the caller.
		/// </summary>
		static public Class_Pojo_UpdateInfo Decode( string SrcStr )
		{
		    string dStr = Sollano.Encrypt.xxtea.Decrypt_Base64( SrcStr , DEF_ENCODE_DECODE_KEY );
		    Class_Pojo_UpdateInfo oneObj = null;

			try 
			{
                oneObj = Newtonsoft.Json.JsonConvert.DeserializeObject<Class_Pojo_UpdateInfo>(dStr);
			}
			catch
			{
			}
			return oneObj;
		}
        /// <summary>
        /// Inverse of Decode: compact JSON, encrypted, then Base64.
        /// </summary>
        static public string Encode( Class_Pojo_UpdateInfo oneObj )
        {
            return Sollano.Encrypt.xxtea.Encrypt_Base64( Newtonsoft.Json.JsonConvert.SerializeObject(oneObj , Newtonsoft.Json.Formatting.None ) , DEF_ENCODE_DECODE_KEY ) ;
        }

	}


/**************************************************************************************/
	public class Class_Response_Base
	{
	    /// <summary>
	    /// ok carries "true" or "false" as text, and callers compare it case-insensitively. For
	    /// check-update replies, data holds the encrypted payload as hex. DoTest uses id as the
	    /// download token.
	    /// </summary>
	    public string ok = "";
	    public string msg = "";
	    
	    public string id = "";
	    public string data = "";
	    
	}


/**************************************************************************************/

	public class Class_Response_CheckUpd
	{
	    public string ok = "";
	    public string msg = "";
	    public string PPUpdVersion = "";
	    public string PPMD5 = "";
	    
	    public Class_PoJo_PPMemo_List PPMemo;
	    
		/// <summary>
		/// Parses in two passes. First the envelope: if ok is "false", an object carrying only ok
		/// and msg is returned. Otherwise data is hex-decrypted and parsed as the full reply, then
		/// ok and msg are copied from the envelope, overriding any in the payload. Returns null
		/// when either pass yields null. Parse exceptions are not caught here; DoCheckUpdate
		/// catches them.
		/// </summary>
		static public Class_Response_CheckUpd GetFromJson( string jsonStr )
		{
		    Class_Response_CheckUpd oneObj = null;
		    Class_Response_Base DecodeObj = null;

            DecodeObj = Newtonsoft.Json.JsonConvert.DeserializeObject<Class_Response_Base>(jsonStr);
            if ( DecodeObj != null )
            {
                if ( DecodeObj.ok.ToLower().CompareTo( "false" ) == 0 )
                {
                    oneObj = new Class_Response_CheckUpd();
                    oneObj.ok = DecodeObj.ok;
                    oneObj.msg = DecodeObj.msg;
                    return oneObj;
                }
			    oneObj = Newtonsoft.Json.JsonConvert.DeserializeObject<Class_Response_CheckUpd>( ConsolePPUpdate.Class_Fun_URLEncode.Decode( DecodeObj.data ));
			    if ( oneObj != null )
			    {
                    oneObj.ok = DecodeObj.ok;
                    oneObj.msg = DecodeObj.msg;
                    return oneObj;
			    }
            }
			return null;
		}
	}


/**************************************************************************************/


	public class Class_Update_Logic
	{
        Class_Fun_Post m_Download = null;
        /// <summary>
        /// Default base URL, replaced by a non-empty URL value in the [Main] section of the ini
        /// file.
        /// </summary>
        string m_BaseURL = "https://sw-license.vendor.example/Update/PPDLCtl.dll?dt=";

		/// <summary>
		/// The ini file is looked up in the directory of the executing assembly. A missing file or
		/// key leaves the default, because IniReadValue returns "" for a missing key.
		/// </summary>
		public Class_Update_Logic()
		{
		    string appPath = Path.GetDirectoryName( System.Reflection.Assembly.GetExecutingAssembly().Location );
		    string iniPath = Path.Combine(appPath , "ConsolePPUpdate.ini");
			string myURL = "";
			if ( File.Exists( iniPath ) )
		    {
		        Class_Ini ini = new Class_Ini(iniPath);
		        if ( ini != null )
		        {
				    myURL = ini.IniReadValue("Main" , "URL");
				    if ( myURL.Length > 0 )
				    {
					    m_BaseURL = myURL;
				    }
		        }
		    }
		}
        
        /// <summary>
        /// Returns the parsed check-update reply, or null when the request or the parsing fails.
        /// </summary>
        public Class_Response_CheckUpd DoCheckUpdate( string idStr , string verStr )
        {
            Class_Response_CheckUpd respObj = null;
            Class_Fun_Post oneP = Class_Fun_Post.GetPost(m_BaseURL );

            try
            {
                // The values are inserted without escaping before the whole string is encrypted.
                string paramStr = string.Format("cmd=checkupd&id={0}&ver={1}" , idStr, verStr );
                respObj = Class_Response_CheckUpd.GetFromJson(oneP.DoPost( paramStr , null));
            }
			catch ( Exception err )
			{
			}
			return respObj ;
        }

        /// <summary>
        /// Asks for a download token; the reply's id field carries it, as DoTest shows.
        /// </summary>
        public Class_Response_Base DoGetToken( )
        {
            Class_Response_Base respObj = null;
            Class_Fun_Post oneP = Class_Fun_Post.GetPost(m_BaseURL );

            try
            {
                respObj = Newtonsoft.Json.JsonConvert.DeserializeObject<Class_Response_Base>(oneP.DoPost( "cmd=gettoken" , null));
            }
			catch ( Exception err )
			{
			}
			return respObj ;
        }

        /// <summary>
        /// Each call replaces m_Download with a new instance, so CheckStop and Stop act on the most
        /// recent download. Returns 1 when its thread started.
        /// </summary>
        public int DoDownloadFile_Start( string tokenStr , string fileName , string localFile )
        {
            m_Download = Class_Fun_Post.GetPost(m_BaseURL );
            if ( m_Download != null )
            {
                string paramStr = "cmd=download&tk=" + tokenStr +"&fn="+fileName;
                return m_Download.DoDownload_Thread_Start( paramStr , localFile );
            }
            return 0;
        }

        /// <summary>
        /// Returns 1 when no download was ever started, so a polling loop exits at once.
        /// </summary>
        public int DoDownloadFile_CheckStop( )
        {
            if ( m_Download != null )
            {
                return m_Download.DoDownload_Thread_CheckStop();
            }
            return 1;

        }

        public int DoDownloadFile_Stop( )
        {
            if ( m_Download != null )
            {
                return m_Download.DoDownload_Thread_Stop();
            }
            return 1;

        }
        
        /// <summary>
        /// Uses the same parameters as the download, so the size comes from a HEAD request on the
        /// very URL that will be fetched.
        /// </summary>
        public long DoGetFileSize( string tokenStr , string fileName )
        {
            long respS = -1;
            Class_Fun_Post oneP = Class_Fun_Post.GetPost(m_BaseURL );

            try
            {
                string paramStr = "cmd=download&tk=" + tokenStr +"&fn="+fileName;
                respS = oneP.DoGetFileSize(paramStr );
            }
			catch ( Exception err )
			{
			}
			return respS ;
        }
        /// <summary>
        /// Walks the whole sequence: check, token, size, start the download, then poll once a
        /// second until the thread ends.
        /// </summary>
        public void DoTest()
        {
            Class_Update_Logic updateObj = new Class_Update_Logic();
            Class_Response_CheckUpd respObj = updateObj.DoCheckUpdate( "000006" , "003");
            
            if ( (respObj != null) && ( respObj.ok.ToLower().CompareTo( "true")==0 ) )
            {
                Class_Response_Base tokenObj = updateObj.DoGetToken();
                if ( (tokenObj != null) && ( tokenObj.ok.ToLower().CompareTo("true") == 0 ) )
                {
                    string fName;
                    
                    // The file name is the id and the version joined by '_' with ".exe"; version
                    // "004" gives "000006_004.exe".
                    fName = string.Format("{0}_{1}.exe" ,"000006" , respObj.PPUpdVersion );
                    
                    updateObj.DoGetFileSize( tokenObj.id , fName  );
                    
                    updateObj = new Class_Update_Logic();
                    
                    if ( updateObj.DoDownloadFile_Start( tokenObj.id ,fName , @"c:\tmp\aaa.bin") == 1)
                    {
                        int iCountSec = 0;
                        while (true )
                        {
                            Thread.Sleep( 1000 );
                            if ( updateObj.DoDownloadFile_CheckStop() == 1 )
                            {
                                break;
                            }
                            iCountSec++;
                        }
                    }
                }
            }
        }


    }

/**************************************************************************************/

	public class Class_Update_Ini
	{
	    public Int64 m_FileSize;
	    public string m_MD5;
	    public string m_Message;
	    public string m_Version;
	    public string m_OK;
	    public Class_PoJo_PPMemo_List m_MessageLst;
		/// <summary>
		/// Reads the five values from [Main]. A missing or non-numeric FileSize makes
		/// Convert.ToInt64 throw and is stored as 0. Missing strings come back as "".
		/// </summary>
		static public Class_Update_Ini Get( string iniName )
		{
		    Class_Update_Ini oneObj = new Class_Update_Ini();
		    if ( oneObj != null )
		    {
                Class_Ini myIni = new Class_Ini(iniName);
                try
                {
                    oneObj.m_FileSize = Convert.ToInt64( myIni.IniReadValue("Main" , "FileSize"));
                }
                catch ( Exception err )
                {
                    oneObj.m_FileSize = 0;
                }
                oneObj.m_MD5 = myIni.IniReadValue("Main" , "MD5");
                oneObj.m_Message = myIni.IniReadValue("Main" , "Message");
                oneObj.m_Version = myIni.IniReadValue("Main" , "Version");
                oneObj.m_OK = myIni.IniReadValue("Main" , "OK");
            }
			return oneObj;
		}
		/// <summary>
		/// Writes the same five keys that Get reads; m_MessageLst is not written.
		/// </summary>
		static public void Set( string iniName , Class_Update_Ini inIni )
		{
		    if ( inIni != null )
		    {
                Class_Ini myIni = new Class_Ini(iniName);
                if ( myIni != null )
                {
                    myIni.IniWriteValue( "Main" , "FileSize" , inIni.m_FileSize.ToString() );
                    myIni.IniWriteValue( "Main" , "MD5" , inIni.m_MD5 );
                    myIni.IniWriteValue( "Main" , "Message" , inIni.m_Message );
                    myIni.IniWriteValue( "Main" , "Version" , inIni.m_Version );
                    myIni.IniWriteValue( "Main" , "OK" , inIni.m_OK );
                }
            }
		}

    }



/**************************************************************************************/
	public class Class_Ini
	{
		public string path;
	
		/// <summary>
		/// The W entry points with CharSet.Unicode keep section names, keys and values as UTF-16
		/// strings.
		/// </summary>
		[DllImport("kernel32", CharSet=CharSet.Unicode)]
		private static extern long WritePrivateProfileStringW(string section,string key, string val,string filePath);
		[DllImport("kernel32", CharSet=CharSet.Unicode)]
		private static extern int GetPrivateProfileStringW(string section,string key, string def, StringBuilder retVal,int size,string filePath);
	
		public Class_Ini(string INIPath)
		{
			path = INIPath;
		}
		public void IniWriteValue(string Section,string Key,string Value)
		{
			WritePrivateProfileStringW(Section,Key,Value,this.path);
		}
		/// <summary>
		/// Reads into a 16384-character buffer, which bounds the length of a value. A missing key
		/// returns the "" default.
		/// </summary>
		public string IniReadValue(string Section,string Key)
		{
			StringBuilder temp = new StringBuilder(16384);
			GetPrivateProfileStringW(Section,Key,"",temp, 16384, this.path);
			return temp.ToString();

		}
	}

}//-end ConsolePPUpdate

namespace ConsolePPUpdate
{



	/// <summary>
	/// Uses a named mutex "&lt;name&gt;_Mutex" as a marker that one instance is alive.
	/// </summary>
	public class MutexCheck
	{
	    public string m_MutexName = "";
	    System.Threading.Mutex m_LiveMutex   = null;

		/// <summary>
		/// Creates the mutex already owned. Returns null if a mutex with that name already existed
		/// or creation threw, so only the first caller gets an object.
		/// </summary>
		static public MutexCheck Create(string inName)
		{
		    bool bIsNew ;
		    MutexCheck oneMutex = null;
		    try
		    {
		        oneMutex = new MutexCheck();
		        oneMutex.m_MutexName = inName + "_Mutex";
                oneMutex.m_LiveMutex = new System.Threading.Mutex(true, oneMutex.m_MutexName , out bIsNew );
                
                if ( !bIsNew ) 
                {
                    oneMutex.m_LiveMutex.Dispose();
                    oneMutex = null;
                }
            }
		    catch ( Exception err )
		    {
		        oneMutex = null;
		    };
		    
		    return oneMutex;
		}
        
		/// <summary>
		/// Wraps a handle to an existing mutex; returns null when none has that name.
		/// </summary>
		static public MutexCheck Open( string inName )
		{
		    MutexCheck oneMutex = null;
		    try
		    {
		        oneMutex = new MutexCheck();
		        oneMutex.m_MutexName = inName+"_Mutex";
                oneMutex.m_LiveMutex =  System.Threading.Mutex.OpenExisting(oneMutex.m_MutexName);
                
            }
		    catch ( Exception err )
		    {
		        oneMutex = null;
		    };
		    
            return oneMutex;
        }
		
		public void SetMutexName( string inName )
		{
            this.m_MutexName = inName + "_Mutex";
        }

		/// <summary>
		/// True when a mutex with this name exists at the time of the call. The handle opened for
		/// the check is disposed immediately.
		/// </summary>
		public bool CheckLive()
		{
		    bool bRetVal = false;
		    try
		    {
                System.Threading.Mutex nowMutex = null;

                nowMutex = System.Threading.Mutex.OpenExisting( this.m_MutexName );
                if ( nowMutex != null )
                {
                    nowMutex.Dispose();
                    bRetVal = true;
                }
            }
		    catch ( Exception err )
		    {
		        bRetVal = false;
		    };
		    
            return bRetVal;
        }
        
		/// <summary>
		/// Disposes the handle from Create or Open, if there is one.
		/// </summary>
		public void Close()
		{
		    if ( (m_LiveMutex) != null )
		    {
                m_LiveMutex.Dispose();
            }
        }
    }



}//-end ConsolePPUpdate



namespace ConsolePPUpdate
{

/*************************************************************************************/

	static public class PPMisc
	{
        /// <summary>
        /// Data-mode codes 0 to 3, each one more than the one before.
        /// </summary>
        static public int DEF_DATA_MODE_NONE = 0;
        static public int DEF_DATA_MODE_ADD  = (DEF_DATA_MODE_NONE+1);
        static public int DEF_DATA_MODE_MODIFY  = (DEF_DATA_MODE_ADD+1);
        static public int DEF_DATA_MODE_SELECT  = (DEF_DATA_MODE_MODIFY+1);

		/// <summary>
		/// Copies the template over fileName, overwriting it. Returns 1, or throws if the copy
		/// fails.
		/// </summary>
		static public int CreateEmptyExcelFile( string srcFile ,   string fileName )
		{
	        File.Copy(srcFile , fileName , true );
	        
	        return 1;
		}


		/// <summary>
		/// Expects "yyyyMMdd-HHmmss". Input with no '-', short fields, non-digits or an invalid
		/// date returns the current time. Parts after a second '-' are ignored.
		/// </summary>
		static public DateTime ParseDateTime(string inStr )
		{
			string[] strArray = null;
			string yyyyMMdd;
			String HHmmss;
			Int32 iYear , iMonth , iDate , iHour , iMin , iSec;
			DateTime retDt = DateTime.Now;
			
			try
			{
				strArray = inStr.Split(new char[1] { '-' });
				if ((strArray != null) && 
					(strArray.Count() >= 2 ) )
				{
                     yyyyMMdd = strArray[0];
                     HHmmss = strArray[1];
					
					iYear = Convert.ToInt32(yyyyMMdd.Substring( 0 , 4 ));
					iMonth = Convert.ToInt32(yyyyMMdd.Substring( 4 , 2 ));
					iDate = Convert.ToInt32(yyyyMMdd.Substring( 6 , 2 ));

					iHour = Convert.ToInt32(HHmmss.Substring( 0 , 2 ));
					iMin = Convert.ToInt32(HHmmss.Substring( 2 , 2 ));
					iSec = Convert.ToInt32(HHmmss.Substring( 4 , 2 ));
					retDt = new DateTime( iYear , iMonth , iDate , iHour , iMin , iSec );
				}
			}
			catch ( Exception err )
			{
			}
            return retDt ;
		}


		/// <summary>
		/// Checks only public string and int fields for a case-insensitive substring of searchStr,
		/// and returns 1 if any matches. A null string field throws when its value is converted to
		/// text.
		/// </summary>
		static public int FindInMembers( string searchStr ,  object oneObj  )
		{
		    int retVal = 0;
			System.Reflection.FieldInfo[] memberInfo;
			memberInfo = oneObj.GetType().GetFields();
			
			if ( memberInfo != null )
			{
				for(int i=0;i<memberInfo.Count();i++)
				{
					if ( memberInfo[i].FieldType == typeof(string)  )
					{
						if ( memberInfo[i].GetValue( oneObj ).ToString().ToLower().Contains( searchStr.ToLower() )  )
						{
						    retVal = 1;
						}
					}
					else if ( memberInfo[i].FieldType == typeof(int)  )
					{
						if ( memberInfo[i].GetValue( oneObj ).ToString().ToLower().Contains( searchStr.ToLower() )  )
						{
						    retVal = 1;
						}
					}
				}
			}
			return retVal;		
		}

		/// <summary>
		/// Produces the same "yyyyMMdd-HHmmss" form that ParseDateTime reads.
		/// </summary>
		public static string GetDateTimeString( DateTime oneDt )
		{
		    return string.Format("{0:yyyyMMdd-HHmmss}", oneDt);
		}


        /// <summary>
        /// Returns the file's MD5 as 32 lowercase hex digits, or "" when the file cannot be read.
        /// </summary>
        static public string GetMD5( string fileName  )
        {
                try
                {
                    using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                    {
                        using (FileStream stream = File.OpenRead(fileName))
                        {
                            return System.BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
                        }
                    }
                }
                catch
                {
                }
                return "";
        }
		
        /// <summary>
        /// Returns the index of the first element equal to findInt, or -1 when there is none or the
        /// list is null.
        /// </summary>
        static public int FindListByInt( ref List<Int32> srcLst , Int32 findInt )
        {
            if ( srcLst != null )
            {
                for( int i=0;i<srcLst.Count;i++ )
                {
                    if ( srcLst[i] == findInt )
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
        
        static public int DEF_STATUS_TRY = 0;
        static public int DEF_STATUS_SIGNED = DEF_STATUS_TRY + 1;

        /// <summary>
        /// Copies the bytes before the first zero byte; with no zero, the whole array is copied.
        /// {0x41,0x42,0x00,0x43} gives {0x41,0x42}.
        /// </summary>
        static public byte[] PureString( ref byte[] inData )
        {
            int i , j;
            byte[] result = null;
            
            for ( i=0;i<inData.Count();i++)
            {
                if ( inData[i] == 0 )
                {
                    break;
                }
            }

            result = new byte[ i ];
            if ( result != null )
            {
                for( j=0;j<i;j++)
                {
                    result[j] = inData[j];
                }
            }
            return result;
        }
        

        /// <summary>
        /// Returns -1 when the file is missing or FileInfo throws.
        /// </summary>
        static public long GetFileSize(string fileName)
        {
			long iRetVal = -1;
			try
			{
			    System.IO.FileInfo fInfo = new System.IO.FileInfo( fileName );
				iRetVal = fInfo.Length;
			}
			catch ( System.Exception err )
			{
			}
			return iRetVal;
        }

	}
    
}//-end ConsolePPUpdate
