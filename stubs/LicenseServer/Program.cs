// Starts the refusing server on the port in the first argument, else 5080.
int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
await new LicenseServer.RefusingLicenseServer(port).RunAsync();
