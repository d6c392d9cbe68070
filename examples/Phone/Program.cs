// The host's part: starts the stand-in phone with the app, launches the activity marked MainLauncher, and passes
// the user's typed commands (standard input) to the phone.
// Options: --screen FILE.png (what the display shows), --data DIR (the app's data folder).
using System.Reflection;
using Android.App;
using StandIn;

for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--data") Phone.DataDir = args[i + 1];
    else if (args[i] == "--screen") Phone.SetScreen(Png.Load(args[i + 1]));
}
var app = typeof(PuyottoAnlyzer.MainActivity).Assembly;
Phone.Install(app);
var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
Phone.Launch(launcher);
Phone.Idle();
Phone.RunCommands(Console.In);
