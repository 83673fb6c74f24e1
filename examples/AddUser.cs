#:project ../src/Installer.csproj
using Installer.Extension;

// The host's part: the installer creates the extension and calls its one job.
IONSecurityExtensions extensions = new IONSecurityExtensions();
Console.WriteLine(extensions.AddUserAccount(args[0], args[1], args[2], args[3], int.Parse(args[4])));
