/*
 * Finds an installed application whose executable and companion library both match one of two
 * known SHA-256 digest pairs, then writes four shortcuts to it, logs the target and its digests,
 * and starts it. FindApplication supplies the verified path. Main then builds shortcuts through a
 * late-bound WScript.Shell COM object, using Shortcut and Set. Any exception stops the remaining
 * steps and ends in a warning dialog with exit code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Collections.Generic;

internal static class OpenLiveCanvas {
  /// <summary>
  /// Lowercase hex digests, matching the exact string format Hash returns.
  /// </summary>
  const string ExpectedExe = "4013e5bc4fc46e9913eccc69d29a317c8271aef4d382767d51d9ca4fd0136c90";
  const string ExpectedDll = "8cbaadcde5eb55f7e945431671be528c01ae9be287d12077b4770fa91a5bd976";
  static string Hash(string path){
    // BitConverter gives "AB-0F-..."; removing dashes and lowercasing yields "ab0f...", so plain
    // string equality against the constants works.
    using(var sha=SHA256.Create()){using(var fs=File.OpenRead(path))return BitConverter.ToString(sha.ComputeHash(fs)).Replace("-","").ToLowerInvariant();}
  }
  static string FindApplication(){
    string localAppData=Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
    List<string> candidates=new List<string>();
    // The registry candidate is tried before the fixed per-user folder; a missing key or empty
    // InstallLocation leaves only the fixed folder.
    using(RegistryKey key=Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{A8ABBB27-BB57-4783-9BE1-E013C8461130}_is1")){
      if(key!=null){string loc=key.GetValue("InstallLocation") as string; if(!String.IsNullOrEmpty(loc))candidates.Add(Path.Combine(Environment.ExpandEnvironmentVariables(loc),"IXSALOR LiveCanvas.exe"));}
    }
    candidates.Add(Path.Combine(localAppData,"Programs","IXSALOR LiveCanvas 13","IXSALOR LiveCanvas.exe"));
    foreach(string c in candidates){
      string exe=Path.GetFullPath(c); string dll=Path.Combine(Path.GetDirectoryName(exe),"IXSALOR LiveCanvas.dll");
      if(!File.Exists(exe)||!File.Exists(dll))continue;
      // A candidate is accepted only if both files match the first pair or both match the second
      // pair; an executable from one pair with a library from the other is skipped.
      if(Hash(exe)!=ExpectedExe||Hash(dll)!=ExpectedDll){ if(Hash(exe)!="dec1886ec359a42e7674270c33a1200af2589a5d1119084c97e6fc75e6851724"||Hash(dll)!="1803c0dd98c59be2b7c8a651d0e57ffe2ea0550da086be80477bfd4b757b6fd8") continue; }
      return exe;
    }
    // Reached when no candidate has both files present with matching digests.
    throw new InvalidOperationException("The approved installed LiveCanvas 13.3 application was not found. Nothing has been installed or changed.\n\nExpected application folder:\n"+Path.Combine(localAppData,"Programs","IXSALOR LiveCanvas 13")+"\n\nThe Setup file in Downloads is not the installed application. Send a screenshot of the application folder or this message to IXSALOR support.");
  }
  /// <summary>
  /// Sets a property by name through reflection, since the shell object is late-bound.
  /// </summary>
  static void Set(object o, string key, object value){ o.GetType().InvokeMember(key,System.Reflection.BindingFlags.SetProperty,null,o,new object[]{value}); }
  static void Shortcut(object shell,string filename,string target){
    Directory.CreateDirectory(Path.GetDirectoryName(filename));
    // The shortcut object is only in memory until Save runs below.
    object lnk=shell.GetType().InvokeMember("CreateShortcut",System.Reflection.BindingFlags.InvokeMethod,null,shell,new object[]{filename});
    // WindowStyle 1 opens a normal window; IconLocation uses icon index 0 of the target.
    try{ Set(lnk,"TargetPath",target); Set(lnk,"Arguments",""); Set(lnk,"WorkingDirectory",Path.GetDirectoryName(target)); Set(lnk,"Description","Open the installed IXSALOR LiveCanvas 13.3 application. Does not install software."); Set(lnk,"IconLocation",target+",0"); Set(lnk,"WindowStyle",1); lnk.GetType().InvokeMember("Save",System.Reflection.BindingFlags.InvokeMethod,null,lnk,null); }
    finally { Marshal.FinalReleaseComObject(lnk); }
  }
  [STAThread] public static int Main(string[] args){
    Application.EnableVisualStyles();
    try{
      string target=FindApplication();
      // Passing true makes a missing ProgID throw, which the outer catch reports.
      object shell=Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell",true));
      try{
        string desktop=Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        string programs=Environment.GetFolderPath(Environment.SpecialFolder.Programs);
        // Each call creates its parent folder first, so the Start-menu subfolder need not exist.
        Shortcut(shell,Path.Combine(desktop,"IXSALOR LiveCanvas - Open.lnk"),target);
        Shortcut(shell,Path.Combine(programs,"IXSALOR LiveCanvas 13","IXSALOR LiveCanvas - Open.lnk"),target);
        Shortcut(shell,Path.Combine(desktop,"IXSALOR LiveCanvas 13.lnk"),target);
        Shortcut(shell,Path.Combine(programs,"IXSALOR LiveCanvas 13","IXSALOR LiveCanvas 13.lnk"),target);
      } finally { Marshal.FinalReleaseComObject(shell); }
      string log=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"IXSALOR","LiveCanvasLaunchRepair");
      Directory.CreateDirectory(log);
      File.WriteAllText(Path.Combine(log,"LAST_LAUNCH.txt"),DateTime.UtcNow.ToString("O")+"\nTarget: "+target+"\nEXE SHA256: "+Hash(target)+"\nDLL SHA256: "+Hash(Path.Combine(Path.GetDirectoryName(target),"IXSALOR LiveCanvas.dll"))+"\nOnly shortcuts repaired. Approved software unchanged.\n");
      // Only a single exact "--repair-only" argument skips the launch.
      if(args.Length==1 && args[0]=="--repair-only") return 0;
      // Starts the target without waiting; exit code 0 means only that it was started.
      ProcessStartInfo info=new ProcessStartInfo(target); info.UseShellExecute=true; info.WorkingDirectory=Path.GetDirectoryName(target); Process.Start(info); return 0;
    } catch(Exception ex){ MessageBox.Show(ex.Message,"Open IXSALOR LiveCanvas - not an installer",MessageBoxButtons.OK,MessageBoxIcon.Warning); return 1; }
  }
}
