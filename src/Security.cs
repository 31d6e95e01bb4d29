/*
 * The static constructor runs once, on first use of the class. It checks a fixed list of file
 * paths and sets IsJailBroken to true if any of them exists. The result is never re-checked after
 * that. Every path is tested, even after a match.
 */
using System.IO;
 public static class Security 
{
    public static bool IsJailBroken;         
    static string[] paths;
    
     static Security() 
     {
         paths = new string[]  
        {   
            "/system/app/Superuser.apk",    
            "/sbin/su", 
            "/system/bin/su",  
            "/system/xbin/su",
            "/data/local/xbin/su",  
            "/data/local/bin/su",     
            "/system/sd/xbin/su",    
            "/system/bin/failsafe/su", 
            "/data/local/su" ,

            "/su/bin/su"
        };
        IsJailBroken = TestFolders();
    }

	private static bool TestFolders()
    {
        bool iE=false;
        for (int i = 0; i < paths.Length; i++) 
        {            
            if (File.Exists(paths[i])) 
                iE= true;
        }

        return iE;
	}
}
