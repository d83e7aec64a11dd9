// Example of the firmware updater client: WebUpdaterClient against a unit's updater service.
Console.WriteLine("UpdaterExample");
