// Replaces MonoMod's IL cursor and HookGen's hooks: the game is patched through Harmony.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using HarmonyLib;
using MonoMod.Cil;
using Game = RoR2;

namespace MonoMod.Cil
{
    public class ILContext(IEnumerable<CodeInstruction> instrs) : List<CodeInstruction>(instrs)
    {
        public delegate void Manipulator(ILContext il);

        public override string ToString() => string.Join("\n", this);
    }

    public class ILCursor(ILContext context)
    {
        public int Index;

        public bool TryGotoNext(Func<CodeInstruction, bool> predicate)
        {
            var i = context.FindIndex(Index, predicate.Invoke);
            if (i >= 0) Index = i;
            return i >= 0;
        }

        public void Remove() => context.RemoveAt(Index);

        public void Emit(Mono.Cecil.Cil.OpCode opCode, string operand) =>
            context.Insert(Index++, new((OpCode)typeof(OpCodes).GetField(opCode.Code.ToString()).GetValue(null), operand));

        public void EmitDelegate<T>(T del) where T : Delegate => context.Insert(Index++, CodeInstruction.CallClosure(del));
    }

    public static class ILPatternMatchingExt
    {
        public static bool MatchCall(this CodeInstruction instr, Type type, string name) =>
            instr.opcode == OpCodes.Call && instr.operand is MethodBase m && m.DeclaringType == type && m.Name == name;
    }

    public static class RuntimeILReferenceBag
    {
        public static class FastDelegateInvokers
        {
            public delegate TResult Func<T, TResult>(T arg);
        }
    }

    // Patches the game method T of the IL event's name with its manipulator.
    public class ILHook<T>
    {
        static readonly Dictionary<MethodBase, ILContext.Manipulator> manipulators = new();

        internal static void Add(ILContext.Manipulator manipulator, [CallerMemberName] string name = null)
        {
            var method = AccessTools.Method(typeof(T), name);
            manipulators[method] = manipulator;
            new Harmony("SteamBuildID").Patch(method, transpiler: new(typeof(ILHook<T>), nameof(Transpile)));
        }

        static IEnumerable<CodeInstruction> Transpile(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            var il = new ILContext(instructions);
            manipulators[original](il);
            return il;
        }
    }
}

namespace IL.RoR2
{
    public class SteamworksLobbyManager : ILHook<Game.SteamworksLobbyManager>
    {
        /// <summary>
        /// Removing a handler does nothing in this stub, whereas a HookGen remove undoes the IL
        /// edit. Adding a handler patches the game method of the same name through a Harmony
        /// transpiler rather than a MonoMod ILHook.
        /// </summary>
        public static event ILContext.Manipulator OnLobbyChanged { add => Add(value); remove { } }
        public static event ILContext.Manipulator OnLobbyDataUpdated { add => Add(value); remove { } }
        public static event ILContext.Manipulator OnLobbyJoined { add => Add(value); remove { } }
    }
}

namespace IL.RoR2.UI
{
    public class SteamBuildIdLabel : ILHook<Game.UI.SteamBuildIdLabel>
    {
        public static event ILContext.Manipulator Start { add => Add(value); remove { } }
    }
}

namespace IL.RoR2.Networking
{
    public class SteamLobbyFinder : ILHook<Game.Networking.SteamLobbyFinder>
    {
        public static event ILContext.Manipulator RequestLobbyListRefresh { add => Add(value); remove { } }
    }
}

namespace On.RoR2
{
    public static class RoR2Application
    {
        public delegate void orig_OnLoad(Game.RoR2Application self);
        public delegate void hook_OnLoad(orig_OnLoad orig, Game.RoR2Application self);

        // Runs the game's load, in its place as a detour.
        internal static hook_OnLoad hook = (orig, self) => orig(self);

        /// <summary>
        /// Adding a handler replaces the single stored hook, unlike HookGen, where each added hook
        /// wraps the ones added before it.
        /// </summary>
        public static event hook_OnLoad OnLoad { add => hook = value; remove { } }
    }
}
