// Stand-in for the host's mod loader: a module's base class with its settings and session, logging,
// the [CustomEntity] attribute, and the loader step that loads a mod's DLL from its everest.yaml,
// registers its module and builds its entities by their [CustomEntity] name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod
{
    public abstract class EverestModule
    {
        public EverestModuleSettings _Settings;
        public EverestModuleSession _Session;

        public virtual Type SettingsType => null;
        public virtual Type SessionType => null;

        public abstract void Load();
        public abstract void Unload();
    }

    public class EverestModuleSettings { }

    public class EverestModuleSession { }

    public enum LogLevel { Verbose, Debug, Info, Warn, Error }

    public static class Logger
    {
        public static readonly Dictionary<string, LogLevel> Levels = new();

        public static void SetLogLevel(string tag, LogLevel level) => Levels[tag] = level;
    }

    public static class Everest
    {
        public static readonly List<EverestModule> Modules = new();
        private static readonly Dictionary<string, Type> entityTypes = new();

        /// <summary>Loads the DLL that the mod folder's everest.yaml names and registers its module.</summary>
        public static EverestModule LoadMod(string modDirectory)
        {
            string dll = File.ReadLines(Path.Combine(modDirectory, "everest.yaml"))
                .Select(line => line.Trim().TrimStart('-', ' '))
                .First(line => line.StartsWith("DLL:"))[4..].Trim();
            Assembly assembly = Assembly.LoadFrom(Path.Combine(modDirectory, dll));
            Type type = assembly.GetTypes().Single(t => t.IsSubclassOf(typeof(EverestModule)));
            return Register((EverestModule)Activator.CreateInstance(type));
        }

        /// <summary>Gives the module its settings and session, claims its entities, then calls Load().</summary>
        public static EverestModule Register(EverestModule module)
        {
            if (module.SettingsType != null)
                module._Settings = (EverestModuleSettings)Activator.CreateInstance(module.SettingsType);
            if (module.SessionType != null)
                module._Session = (EverestModuleSession)Activator.CreateInstance(module.SessionType);
            foreach (Type type in module.GetType().Assembly.GetTypes())
                foreach (string id in type.GetCustomAttribute<CustomEntityAttribute>()?.IDs ?? Array.Empty<string>())
                    entityTypes[id] = type;
            Modules.Add(module);
            module.Load();
            return module;
        }

        /// <summary>Builds an entity with its (EntityData, Vector2, EntityID) or (EntityData, Vector2) constructor.</summary>
        public static Entity LoadEntity(EntityData data, Vector2 offset)
        {
            if (!entityTypes.TryGetValue(data.Name, out Type type))
                throw new ArgumentException($"no entity is named {data.Name}");
            object[] args = type.GetConstructor(new[] { typeof(EntityData), typeof(Vector2), typeof(EntityID) }) != null
                ? new object[] { data, offset, new EntityID(data.Level, data.ID) }
                : new object[] { data, offset };
            try
            {
                var entity = (Entity)Activator.CreateInstance(type, args);
                entity.SourceData = data;
                return entity;
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }
}

namespace Celeste.Mod.Entities
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEntityAttribute : Attribute
    {
        public string[] IDs;

        public CustomEntityAttribute(params string[] ids)
        {
            IDs = ids;
        }
    }
}
