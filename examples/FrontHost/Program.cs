// Пример: делает часть iikoFront — загружает плагин во фронт в памяти (stubs/Resto.Front.Api)
// и выполняет команды со стандартного ввода, по одной в строке.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Plugin.App.Services;
using Resto.Front.Api.InMemory;

namespace FrontHost;

internal static class Program
{
    private static void Main(string[] args)
    {
        // The first command-line argument, when given, replaces the default configs folder next to
        // the executable.
        var configsDirectory = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configs");
        var front = new InMemoryFront(configsDirectory);
        Console.WriteLine($"[iikoFront] Папка конфигураций: {configsDirectory}");

        // The plugin lives for as long as input lasts and is disposed once standard input ends.
        using (new Plugin.EntryPoint())
        {
            string line;
            // ReadLine returns null at end of input, which ends the loop.
            while ((line = Console.ReadLine()) != null)
            {
                // A failing command only prints its message, so one bad line does not end the
                // session.
                try
                {
                    Execute(front, line.Trim());
                }
                catch (Exception e)
                {
                    Console.WriteLine($"[iikoFront] Ошибка: {e.Message}");
                }
            }
        }
    }

    private static void Execute(InMemoryFront front, string line)
    {
        // The command is the text before the first space, and the trimmed rest is its argument:
        // "press  Settings" gives "press" and "Settings".
        var command = line.Split(' ')[0];
        var argument = line.Substring(command.Length).Trim();
        switch (command)
        {
            // A blank line is already trimmed to empty in Main, so it gives an empty command and
            // is skipped.
            case "":
                return;
            case "buttons":
                foreach (var button in front.Buttons)
                    Console.WriteLine($"[iikoFront] Кнопка: {button}");
                return;
            case "press":
                front.PressButton(argument);
                return;
            case "admin":
                // Any argument other than "on", including none, removes the right.
                if (argument == "on")
                    front.Permissions.Add("ADMIN");
                else
                    front.Permissions.Remove("ADMIN");
                Console.WriteLine($"[iikoFront] Право ADMIN у текущего пользователя: {argument}");
                return;
            case "call":
                // At most three parts, so the request keeps its spaces: "call Orders Get {"id":
                // 1}" gives "Orders", "Get" and "{"id": 1}". With fewer than two parts, indexing
                // parts[1] throws, and Main prints that error.
                var parts = argument.Split(new[] { ' ' }, 3);
                // Without a third part the request sent is the JSON literal null.
                var request = Encoding.UTF8.GetBytes(parts.Length > 2 ? parts[2] : "null");
                var answer = front.CallExternalOperation(GeneralConstantsService.PluginLicense, parts[0], parts[1], request);
                Console.WriteLine($"[iikoFront] Ответ {parts[0]}/{parts[1]}: {Encoding.UTF8.GetString(answer)}");
                return;
            case "wait":
                // The seconds are parsed with the invariant culture, so "0.5" means half a second
                // under any locale; the input thread blocks meanwhile.
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(argument, CultureInfo.InvariantCulture)));
                return;
            default:
                Console.WriteLine($"[iikoFront] Неизвестная команда: {command}");
                return;
        }
    }
}
