/*
 * Talks to the optional Ancient Scepter plugin purely through reflection, so there is no
 * compile-time reference to it. The plugin is found by its BepInEx GUID in the chainloader, its
 * item type by simple name, and its singleton through a static member named "instance". The
 * four-argument RegisterScepterSkill overload is then invoked on that singleton. Every failure is
 * logged or returned as false rather than thrown.
 */
using System.Reflection;

// The Ancient Scepter is detected at runtime: it is optional.
namespace ArbiterRework
{
    internal static class ScepterCompat
    {
        internal const string GUID = "com.DestroyedClone.AncientScepter";

        /// <summary>
        /// This only checks the chainloader table. It can be true while the plugin's Instance is
        /// still null.
        /// </summary>
        internal static bool Installed => BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(GUID);

        /// <summary>
        /// itemType is cleared first so the out value is defined on every early return.
        /// </summary>
        private static object GetItemInstance(out System.Type itemType)
        {
            itemType = null;

            if (!BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(GUID, out var info) || info.Instance == null)
            {
                return null;
            }

            var assembly = info.Instance.GetType().Assembly;
            // The type is matched by simple name, and the first match in GetTypes order wins. A
            // type-load exception from GetTypes reaches the catch in RegisterScepterSkill.
            itemType = System.Linq.Enumerable.FirstOrDefault(assembly.GetTypes(),
                t => t.Name == "AncientScepterItem");

            if (itemType == null)
            {
                return null;
            }

            // Walks up the base types, checking a static property before a static field at each
            // level. The first one named "instance" wins, even if its value is null.
            for (var type = itemType; type != null; type = type.BaseType)
            {
                var instanceProperty = type.GetProperty("instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

                if (instanceProperty != null)
                {
                    return instanceProperty.GetValue(null);
                }

                var instanceField = type.GetField("instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

                if (instanceField != null)
                {
                    return instanceField.GetValue(null);
                }
            }

            return null;
        }

        internal static bool RegisterScepterSkill(RoR2.Skills.SkillDef replacingDef, string bodyName,
            RoR2.SkillSlot slot, int variant)
        {
            try
            {
                var item = GetItemInstance(out var itemType);

                if (item == null)
                {
                    return false;
                }

                // RegisterScepterSkill is an instance method with several
                // overloads; pick the (skill, body, slot, variant) one explicitly.
                var register = System.Linq.Enumerable.FirstOrDefault(item.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance),
                    m => m.Name == "RegisterScepterSkill"
                        && m.GetParameters() is var p
                        && p.Length == 4
                        && p[0].ParameterType == typeof(RoR2.Skills.SkillDef)
                        && p[1].ParameterType == typeof(string)
                        && p[2].ParameterType == typeof(RoR2.SkillSlot)
                        && p[3].ParameterType == typeof(int));

                if (register == null)
                {
                    ReworkPlugin.Log("Ancient Scepter found, but RegisterScepterSkill(SkillDef,string,SkillSlot,int) was not.");
                    return false;
                }

                var result = register.Invoke(item, new object[] { replacingDef, bodyName, slot, variant });
                // A bool return is passed through. A void method yields null from Invoke and so
                // counts as success, as does any other return type.
                return result is bool registered ? registered : true;
            }
            catch (System.Exception ex)
            {
                ReworkPlugin.Log("Failed to register Ancient Scepter skill: " + ex);
                return false;
            }
        }
    }
}
