/*
 * Holds two key strings, KTK and MACkey, which come from the first two lines of a small text file,
 * and writes them back on Dispose when either was assigned. The file location is fixed at
 * construction, and Load runs once there, so IsExist tells whether the file was found.
 */
namespace MX.Models
{
    using System;
    using System.IO;
    using System.Reflection;
    using CommonInfra;

    public class SecDB:IDisposable
    {
    	public bool IsExist { get; private set; }
        private string FullSecDBfilename;
    	private bool isValueChange = false;
    	private string _ktk ;
        public string KTK { get { return _ktk; } set { _ktk = value; isValueChange=true; } }
        private string _mackey;
        public string MACkey { get { return _mackey; } set { _mackey = value; isValueChange = true; } }
    	public SecDB(string path, string DBFileName="Sec.DB")
    	{
    		// A name that already counts as a full file name is used as is. Otherwise it is joined
    		// to path, or to the folder of the executing assembly when path is blank.
    		if (DBFileName.IsFullFileName())
    			FullSecDBfilename= DBFileName;
    		else 
    		{
    			if (string.IsNullOrWhiteSpace(path)) 
    			path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    			FullSecDBfilename=Path.Combine(path, DBFileName);
    		}
    		
    		IsExist = Load();
    	}
        private bool Load()
        {
            // A missing file leaves both keys null.
            if (!File.Exists(FullSecDBfilename))
            {
                return false;
            }
            
            // One line gives only KTK, with MACkey empty. Two or more lines give the first two,
            // and any later lines are dropped on the next Save. An empty file gives two empty keys
            // but still counts as existing.
            string[] lines = File.ReadAllLines(FullSecDBfilename);
            
            if (lines.Length == 1)
            {
                _ktk = lines[0];
                _mackey = "";
            }
            else if (lines.Length >= 2)
            {
                _ktk = lines[0];
                _mackey = lines[1];
            }
            else // (lines.Length == 0)
            {
                _ktk = "";
                _mackey = "";
            }
            return true;
        }

        public bool Save()
        {
            try
            {
                // Passing false overwrites the file, so Save always leaves exactly the two key
                // lines. Any IO error makes it return false instead of throwing.
                using (StreamWriter outfile = new StreamWriter(this.FullSecDBfilename, false))
                {
                    outfile.WriteLine(_ktk);
                    outfile.WriteLine(_mackey);
            	}
                return true;	
            }
            catch{return false;}
        }
        public void Dispose()
        {
        	// Any assignment triggers a save, even one that sets the same value again. The result
        	// of Save is ignored here.
        	if (isValueChange) Save();
        }
    }
}
