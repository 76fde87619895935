using System;
using System.Collections.Generic;
using System.Reflection;
using SonicDash.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// What each scene the game loads holds, built from the project's own components on plain
    /// GameObjects with the plainest settings their jobs need. Art is blank.
    /// </summary>
    public static partial class Scenes
    {
        const BindingFlags AllFields = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Assembly s_game = typeof(GuiPage).Assembly;
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        public static void Register()
        {
            EngineHost.RegisterScene("s_boot", BuildBoot);
            EngineHost.RegisterScene("s_common", BuildCommon);
            EngineHost.RegisterScene("s_gui", BuildGui);
            EngineHost.RegisterScene("s_sprites", BuildSprites);
            EngineHost.RegisterScene("s_vendor", BuildVendor);
            EngineHost.RegisterScene("s_missions", BuildMissions);
            EngineHost.RegisterScene("s_daily_login_bonuses", BuildDailyLoginBonuses);
            EngineHost.RegisterScene("s_prizes", BuildPrizes);
            EngineHost.RegisterScene("s_tracks", BuildTracks);
            EngineHost.RegisterScene("s_game", BuildGame);
            RegisterPages();
            RegisterOnlinePages();
            RegisterStorePages();
            RegisterPlatformPages();
        }

        // ---- helpers

        /// <summary>The game's component of that (simple) class name.</summary>
        static Type TypeOf(string name)
        {
            Type type;
            if (!s_types.TryGetValue(name, out type))
            {
                foreach (Type t in s_game.GetTypes())
                {
                    if (t.Name == name && typeof(Component).IsAssignableFrom(t))
                    {
                        type = t;
                    }
                }
                if (type == null)
                {
                    throw new ArgumentException("no component " + name);
                }
                s_types[name] = type;
            }
            return type;
        }

        static GameObject Object(string name, params string[] components)
        {
            GameObject go = new GameObject(name);
            foreach (string component in components)
            {
                go.AddComponent(TypeOf(component));
            }
            return go;
        }

        static GameObject Child(GameObject parent, string name, params string[] components)
        {
            GameObject go = Object(name, components);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>Sets a serialized field as the scene file would.</summary>
        static void Set(object target, string field, object value)
        {
            FieldInfo info = null;
            for (Type type = target.GetType(); info == null && type != null; type = type.BaseType)
            {
                info = type.GetField(field, AllFields);
            }
            if (info == null)
            {
                throw new ArgumentException(target.GetType().Name + " has no field " + field);
            }
            info.SetValue(target, value);
        }

        static Component Get(GameObject go, string component)
        {
            return go.GetComponent(TypeOf(component));
        }

        /// <summary>A button under the parent whose onClick calls the method on the target, as a scene's button would.</summary>
        static Button Button(GameObject parent, string name, UnityEngine.Object target, string method)
        {
            GameObject go = Child(parent, name);
            Button button = go.AddComponent<Button>();
            button.onClick.AddPersistentListener(target, method);
            return button;
        }

        /// <summary>A button whose onClick calls the method with a fixed argument, as a scene's button set in the inspector would.</summary>
        static Button Button(GameObject parent, string name, UnityEngine.Object target, string method, object argument)
        {
            Button button = Child(parent, name).AddComponent<Button>();
            button.onClick.AddPersistentListener(target, method, argument);
            return button;
        }

        /// <summary>A PropertyBinding on the holder copying the source's property into the target's member each frame, as a page's layout binds it.</summary>
        static void Bind(GameObject holder, Component source, string property, Component target, string member)
        {
            PropertyBinding binding = holder.AddComponent<PropertyBinding>();
            binding.Source = new PropertyReference(source, property);
            binding.Target = new PropertyReference(target, member);
        }

        static Text Text(GameObject parent, string name)
        {
            return Child(parent, name).AddComponent<Text>();
        }
    }
}
