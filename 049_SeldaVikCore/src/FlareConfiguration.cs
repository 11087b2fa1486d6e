/*
 * Reads application settings once at construction through SettingsReader and exposes them
 * read-only: a required data path, an optional extra node folder, a standard-node-folder flag and
 * a per-user local application data folder that is created on demand.
 */
using System;
using System.IO;
using SeldaVik.Core.Configuration;

namespace SeldaVik.Core
{
	public class FlareConfiguration
	{
		bool useStandardNodeFolder;
		string datapath;
		string additionalNodePath;
		string userAppData;
		
		public FlareConfiguration()
		{
			// A null or empty DataPath throws, so no instance exists without one.
			datapath = SettingsReader.Read("DataPath");
			if (string.IsNullOrEmpty(datapath))
			{
				throw new Exception("Data Path is not set");
			}
			
			try
			{
				// A read failure and a folder that does not exist both leave AdditionalNodePath
				// null.
				additionalNodePath = SettingsReader.Read("AdditionalNodeFolder");
				if (!Directory.Exists(additionalNodePath))
				{
					additionalNodePath = null;
				}
			}
			catch
			{
				additionalNodePath = null;
			}
			
			
			try
			{
				int useStd;
				// Any positive integer enables the flag, e.g. "2" gives true and "0" false;
				// unparsable text leaves the default false.
				if(int.TryParse(SettingsReader.Read("UseStdNodeFolder"), out useStd))
				{
					useStandardNodeFolder = useStd > 0;
				}
			}
			catch
			{
				useStandardNodeFolder = false;
			}
			
			userAppData = (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\seldavik\\");
		}
		
		public string DataPath
		{
			get
			{
				return datapath;
			}
		}
		
		public bool UseStandardNodeFolder
		{
			get{ return useStandardNodeFolder;}
		}
		
		public string AdditionalNodePath
		{
			get
			{
				return additionalNodePath;
			}
		}
		
		public string UserAppData
		{
			get
			{
				// The folder is created on the first read that finds it missing, then the call
				// pauses 500 ms before returning the path.
				if(!Directory.Exists(userAppData))
				{
					Directory.CreateDirectory(userAppData);
					System.Threading.Thread.Sleep(500);
				}
				return userAppData;
			}
		}
	}
}
