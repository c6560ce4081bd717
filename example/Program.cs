// Does the host program's part for the MQTT library: starts the broker and the client, waits for a
// controller, then sends each line "<InverterCMD member> <OperatorData as JSON>" read from standard
// input through IInverter.SendCMDAsync and prints the result.
using LORNEREX.Inverter;
using LORNEREX.Inverter.CMD;
using LORNEREX.Inverter.Model;
using LORNEREX.MQTTSever;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

var server = new MQTTServerHelper();
IInverter inverter = new Inverter_MQTT();
server.Info += (s, e) => Console.WriteLine($"Info: {e}");
server.DevChange += inverter.DevStatusChange;
inverter.State += (s, e) => Console.WriteLine($"State: {e}");
inverter.React += (s, e) => Console.WriteLine($"React: {e}");
inverter.Alarm += (s, e) => Console.WriteLine($"Alarm: {JsonConvert.SerializeObject(e, new StringEnumConverter())}");
inverter.Init();
await server.Start();
while (!server.CheckServerState())
{
    await Task.Delay(100);
}
await inverter.StartAsync();

Console.WriteLine("Waiting for a controller to join...");
while (string.IsNullOrEmpty(await inverter.GetCurrentSN()))
{
    await Task.Delay(200);
}
Console.WriteLine($"Controller {await inverter.GetCurrentSN()} joined; type commands.");

string line;
while ((line = Console.ReadLine()) != null)
{
    if (string.IsNullOrWhiteSpace(line))
    {
        continue;
    }
    var parts = line.Trim().Split(' ', 2);
    InverterCMD cmd;
    OperatorData data;
    try
    {
        cmd = Enum.Parse<InverterCMD>(parts[0]);
        data = parts.Length > 1 ? JsonConvert.DeserializeObject<OperatorData>(parts[1]) : new OperatorData();
    }
    catch (Exception ex)
    {
        Console.WriteLine($"Cannot parse \"{line}\": {ex.Message}");
        continue;
    }
    var result = await inverter.SendCMDAsync(cmd, data);
    Console.WriteLine(result == null
        ? $"{cmd}: no result (null)"
        : $"{cmd}: IsSuccess={result.IsSuccess} Reason={result.Reason} result={JsonConvert.SerializeObject(result.result)}");
}

await inverter.StopAsync();
await server.Stop();
