// Stand-in for Mirror's weaver. Mirror turns a [ClientRpc] call into a message to the clients;
// here an RPC runs where it is called, so the one thing left to weave is includeOwner = false:
// such a method returns at once on the machine that owns the object.
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

public static class Program
{
    public static void Main(string[] args)
    {
        DefaultAssemblyResolver resolver = new DefaultAssemblyResolver();
        resolver.AddSearchDirectory(Path.GetDirectoryName(Path.GetFullPath(args[0])));
        resolver.AddSearchDirectory(args[1]);
        bool symbols = File.Exists(Path.ChangeExtension(args[0], ".pdb"));
        using AssemblyDefinition game = AssemblyDefinition.ReadAssembly(args[0],
            new ReaderParameters { ReadWrite = true, ReadSymbols = symbols, AssemblyResolver = resolver });
        ModuleDefinition module = game.MainModule;
        MethodReference skip = null;
        int woven = 0;
        foreach (MethodDefinition method in module.Types.SelectMany(t => t.Methods).Where(m => m.HasBody).ToList())
        {
            CustomAttribute rpc = method.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == "Mirror.ClientRpcAttribute");
            if (rpc == null || !rpc.Fields.Any(f => f.Name == "includeOwner" && !(bool)f.Argument.Value)) continue;
            Instruction first = method.Body.Instructions[0];
            if (first.Next?.Operand is MethodReference called && called.Name == "SkipsOwner") continue;
            skip ??= module.ImportReference(rpc.AttributeType.Resolve().Module.GetType("Mirror.NetworkBehaviour").Methods.First(m => m.Name == "SkipsOwner"));
            ILProcessor il = method.Body.GetILProcessor();
            il.InsertBefore(first, il.Create(OpCodes.Ldarg_0));
            il.InsertBefore(first, il.Create(OpCodes.Call, skip));
            il.InsertBefore(first, il.Create(OpCodes.Brfalse, first));
            il.InsertBefore(first, il.Create(OpCodes.Ret));
            woven++;
        }
        game.Write(new WriterParameters { WriteSymbols = symbols });
        System.Console.WriteLine("Weaver: " + woven + " owner-excluding RPCs");
    }
}
