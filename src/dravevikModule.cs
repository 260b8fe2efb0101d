/*
 * Everest module entry point: stores itself in Instance so the static Settings and Session
 * properties reach the current settings and session objects, and on Load fills
 * ExtendedVariantImports.
 */
using System;
using Monocle;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using MonoMod.ModInterop;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.dravevik;

    public class dravevikModule : EverestModule
    {
        public static dravevikModule Instance;

        public override Type SettingsType => typeof(dravevikModuleSettings);
        public static dravevikModuleSettings Settings => Instance._Settings as dravevikModuleSettings;

        public override Type SessionType => typeof(dravevikModuleSession);
        public static dravevikModuleSession Session => Instance._Session as dravevikModuleSession;

        public dravevikModule()
        {
            Instance = this;
            Logger.SetLogLevel(nameof(dravevikModule), LogLevel.Verbose);
        }

        public override void Load()
        {
            // Binds ExtendedVariantImports' delegate field, which PlayerCannon's TimeWarp calls.
            typeof(ExtendedVariantImports).ModInterop();
        }

        public override void Unload()
        {
            
        }
    }
