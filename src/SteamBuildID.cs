/*
 * Makes the game report the Steam client's build id, as an invariant string, wherever lobby code
 * and the version label would call RoR2Application.GetBuildId. Awake hooks application load, and
 * once the original load has run it passes the client's build id to ModifyIl. ModifyIl registers
 * IL hooks on five methods. Those hooks swap each GetBuildId call for a constant string. In lobby
 * joining, they also let a lobby that reports "MOD" count as a match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.Networking;
using BepInEx;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using UnityEngine;

namespace SteamBuildID
{
    [BepInPlugin("com.belrevio.SteamBuildID", "SteamBuildID", "1.0.0")]
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    public class SteamBuildId : BaseUnityPlugin
    {
        public void Awake()
        {
            var changesApplied = false;

            On.RoR2.RoR2Application.OnLoad += (orig, self) =>
            {
                orig(self);

                // The captured flag stops a later load from stacking a second set of identical IL
                // hooks onto the same methods.
                if (changesApplied) return;

                ModifyIl(self.steamworksClient.BuildId);

                changesApplied = true;
            };
        }

        public void ModifyIl(int buildId)
        {

            IL.RoR2.SteamworksLobbyManager.OnLobbyChanged += il =>
            {
                var c = new ILCursor(il);
                // Each matched call instruction is removed and an Ldstr pushing the id string
                // takes its place, so the code after it receives that constant instead of the
                // call's result.
                while (c.TryGotoNext(x => x.MatchCall(typeof(RoR2Application), "GetBuildId")))
                {

                    c.Remove();
                    c.Emit(OpCodes.Ldstr, TextSerialization.ToStringInvariant(buildId));
                }
            };

            IL.RoR2.SteamworksLobbyManager.OnLobbyDataUpdated += il =>
            {
                var c = new ILCursor(il);
                while (c.TryGotoNext(x => x.MatchCall(typeof(RoR2Application), "GetBuildId")))
                {
                    c.Remove();
                    c.Emit(OpCodes.Ldstr, TextSerialization.ToStringInvariant(buildId));
                }
            };

            IL.RoR2.SteamworksLobbyManager.OnLobbyJoined += il =>
            {
                var c = new ILCursor(il);
                while (c.TryGotoNext(x => x.MatchCall(typeof(RoR2Application), "GetBuildId")))
                {
                    c.Remove();
                    c.Emit(OpCodes.Ldstr, TextSerialization.ToStringInvariant(buildId));


                    // After one swap, the cursor moves to the next string inequality and inserts
                    // the delegate before it, rewriting the string on top of the stack; the break
                    // limits this to one insertion.
                    while (c.TryGotoNext(x => x.MatchCall(typeof(string), "op_Inequality")))
                    {
                        Debug.Log(c.Index);
                        c.EmitDelegate<RuntimeILReferenceBag.FastDelegateInvokers.Func<string, string>>((lobbyBuildId) =>
                        {
                            // With buildId 4892, a lobby value of "MOD" or "4892" becomes "4892"
                            // and compares equal; any other value passes through unchanged.
                            if (lobbyBuildId == "MOD" || lobbyBuildId == TextSerialization.ToStringInvariant(buildId))
                            {
                                Debug.Log(il);
                                Debug.Log(lobbyBuildId);
                                return TextSerialization.ToStringInvariant(buildId);
                            }

                            return lobbyBuildId;
                        });
                        break;

                    }
                }
            };

            IL.RoR2.UI.SteamBuildIdLabel.Start += il =>
            {
                var c = new ILCursor(il);
                while (c.TryGotoNext(x => x.MatchCall(typeof(RoR2Application), "GetBuildId")))
                {
                    c.Remove();
                    // The label text gets a marker suffix, for example "4892 / MOD".
                    c.Emit(OpCodes.Ldstr, TextSerialization.ToStringInvariant(buildId) + " / MOD");
                }
            };

            IL.RoR2.Networking.SteamLobbyFinder.RequestLobbyListRefresh += il =>
            {
                var c = new ILCursor(il);
                while (c.TryGotoNext(x => x.MatchCall(typeof(RoR2Application), "GetBuildId")))
                {
                    c.Remove();
                    c.Emit(OpCodes.Ldstr, TextSerialization.ToStringInvariant(buildId));
                }
            };
        }
    }
}
