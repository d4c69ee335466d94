/*
 * Tests reach the non-public static methods of the OpenLiveCanvas type by reflection and check
 * that FindApplication refuses missing or mismatched installs and that Hash yields lowercase hex.
 * The refusal tests build fake installs in the per-user programs folder, in a temporary folder and
 * under an uninstall registry key, then remove only what they created.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

public class OpenLiveCanvasTests {
  const string Key=@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{A8ABBB27-BB57-4783-9BE1-E013C8461130}_is1";
  static readonly string Folder=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Programs","IXSALOR LiveCanvas 13");
  static object Call(string name,params object[] args){
    // Unwrapping the inner exception lets Assert.Throws see the type that the invoked method
    // threw.
    try{ return Assembly.Load("OpenLiveCanvas").GetType("OpenLiveCanvas").GetMethod(name,BindingFlags.NonPublic|BindingFlags.Static).Invoke(null,args); }
    catch(TargetInvocationException ex){ throw ex.InnerException; }
  }
  static string Refusal(){ return Assert.Throws<InvalidOperationException>(()=>Call("FindApplication")).Message; }
  static bool KeyExists(string name){ using(RegistryKey key=Registry.CurrentUser.OpenSubKey(name))return key!=null; }
  // The outermost part of path that does not exist yet: the test removes it when done, and
  // touches nothing that was there before.
  static string FirstMissing(string path,char separator,Func<string,bool> exists){
    int i=path.LastIndexOf(separator);
    // Walks up one separator at a time while the parent is missing; i>0 stops before an empty
    // root.
    return i>0&&!exists(path.Substring(0,i))?FirstMissing(path.Substring(0,i),separator,exists):path;
  }
  static void Install(string folder){
    Directory.CreateDirectory(folder);
    // The files have the expected names but plain text contents.
    File.WriteAllText(Path.Combine(folder,"IXSALOR LiveCanvas.exe"),"not the approved executable");
    File.WriteAllText(Path.Combine(folder,"IXSALOR LiveCanvas.dll"),"not the approved library");
  }

  [Fact] public void RefusesWhenNothingIsInstalled(){
    // The test needs a machine without this install, so it never overwrites a real one.
    Assert.False(Directory.Exists(Folder)); Assert.False(KeyExists(Key));
    Assert.Contains("Expected application folder:\n"+Folder+"\n",Refusal());
  }

  [Fact] public void RefusesInstallsThatAreNotApproved(){
    Assert.False(Directory.Exists(Folder)); Assert.False(KeyExists(Key));
    // Taken before anything is created, so the cleanup deletes only new folders and keys.
    string folders=FirstMissing(Folder,Path.DirectorySeparatorChar,Directory.Exists), keys=FirstMissing(Key,'\\',KeyExists);
    string other=Path.Combine(Path.GetTempPath(),Guid.NewGuid().ToString("N"));
    try{
      Install(Folder);
      Refusal();
      Install(other);
      Environment.SetEnvironmentVariable("LIVECANVAS_TEST_FOLDER",other);
      // The location is an environment variable reference, not a literal path.
      using(RegistryKey key=Registry.CurrentUser.CreateSubKey(Key))key.SetValue("InstallLocation","%LIVECANVAS_TEST_FOLDER%");
      Refusal();
      // Now only the registry install is left, and it lacks the library.
      Directory.Delete(Folder,true); File.Delete(Path.Combine(other,"IXSALOR LiveCanvas.dll"));
      Refusal();
    } finally {
      if(Directory.Exists(folders))Directory.Delete(folders,true);
      if(Directory.Exists(other))Directory.Delete(other,true);
      Registry.CurrentUser.DeleteSubKeyTree(keys,false);
    }
  }

  [Fact] public void HashIsLowercaseHexSha256(){
    string file=Path.GetTempFileName();
    try{
      File.WriteAllText(file,"abc");
      // The expected value is the lowercase hex digest of the three UTF-8 bytes written.
      Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad",Call("Hash",file));
    } finally { File.Delete(file); }
  }
}
