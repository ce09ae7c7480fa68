// Заглушка пакета ReactiveUI.Fody (не раздаётся): ткач Fody для атрибута [Reactive].
// Сеттер каждого автосвойства с [Reactive] заменяется на this.RaiseAndSetIfChanged(ref поле, value, "Имя").
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

public class ModuleWeaver : BaseModuleWeaver
{
    /// <summary>
    /// Only [Reactive] is woven here; the published ReactiveUI.Fody weaver also handles
    /// [ObservableAsProperty].
    /// </summary>
    public override void Execute()
    {
        var raiseAndSetIfChanged = ModuleDefinition.ImportReference(FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions")
            .Methods.Single(m => m.Name == "RaiseAndSetIfChanged"));

        foreach (var type in ModuleDefinition.GetTypes())
        {
            foreach (var property in type.Properties.Where(IsReactive))
            {
                var backingField = type.Fields.SingleOrDefault(f => f.Name == $"<{property.Name}>k__BackingField");
                if (backingField == null || property.SetMethod == null)
                {
                    WriteError($"[Reactive] {type.FullName}.{property.Name}: нужно автосвойство с сеттером");
                    continue;
                }

                var call = new GenericInstanceMethod(raiseAndSetIfChanged);
                call.GenericArguments.Add(type);
                call.GenericArguments.Add(property.PropertyType);

                var body = property.SetMethod.Body;
                body.Instructions.Clear();
                var il = body.GetILProcessor();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldflda, backingField);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldstr, property.Name);
                il.Emit(OpCodes.Call, call);
                il.Emit(OpCodes.Pop);
                il.Emit(OpCodes.Ret);
                WriteDebug($"[Reactive] {type.FullName}.{property.Name}");
            }
        }
    }

    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "ReactiveUI";
    }

    private static bool IsReactive(PropertyDefinition property) =>
        property.CustomAttributes.Any(a => a.AttributeType.FullName == "ReactiveUI.Fody.Helpers.ReactiveAttribute");
}
