// Stand-in for Mirror's weaver. Mirror turns a [Command] call into a message to the server and a
// [ClientRpc] call into one to the clients; here both run where they are called, so what is left
// to weave is where they must not run: a command on a client with no server goes nowhere, and a
// [ClientRpc(includeOwner = false)] method returns at once on the machine that owns the object.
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
        TypeDefinition behaviour = module.AssemblyReferences.Select(resolver.Resolve).Select(a => a.MainModule.GetType("Mirror.NetworkBehaviour")).First(t => t != null);
        MethodReference Check(string name) => module.ImportReference(behaviour.Methods.First(m => m.Name == name));
        int woven = 0;
        foreach (MethodDefinition method in module.Types.SelectMany(t => t.Methods).Where(m => m.HasBody).ToList())
        {
            CustomAttribute command = method.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == "Mirror.CommandAttribute");
            CustomAttribute rpc = method.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == "Mirror.ClientRpcAttribute");
            bool excludesOwner = rpc != null && rpc.Fields.Any(f => f.Name == "includeOwner" && !(bool)f.Argument.Value);
            if (command == null && !excludesOwner) continue;
            Instruction first = method.Body.Instructions[0];
            if (new[] { first.Operand, first.Next?.Operand }.OfType<MethodReference>().Any(m => m.Name == "NoServer" || m.Name == "SkipsOwner")) continue;
            ILProcessor il = method.Body.GetILProcessor();
            if (command != null) il.InsertBefore(first, il.Create(OpCodes.Call, Check("NoServer")));
            else
            {
                il.InsertBefore(first, il.Create(OpCodes.Ldarg_0));
                il.InsertBefore(first, il.Create(OpCodes.Call, Check("SkipsOwner")));
            }
            il.InsertBefore(first, il.Create(OpCodes.Brfalse, first));
            il.InsertBefore(first, il.Create(OpCodes.Ret));
            woven++;
        }
        game.Write(new WriterParameters { WriteSymbols = symbols });
        System.Console.WriteLine("Weaver: " + woven + " commands and owner-excluding RPCs");
    }
}
