// Example of the PC client library: UnitAccess finds, monitors and controls units.
Console.WriteLine("UnitAccessExample");
await UnitFamilies.RunAsync(args);
