// Replacement for the ExtendedVariantMode mod, which no registry serves: a module that exports
// TriggerFloatVariant as "ExtendedVariantMode". It keeps each variant's value and prints the change;
// GameSpeed sets the stand-in engine's time rate.
using System;
using System.Collections.Generic;
using System.Globalization;
using Celeste.Mod;
using Monocle;
using MonoMod.ModInterop;

namespace ExtendedVariants
{
    public class ExtendedVariantsModule : EverestModule
    {
        public override void Load() => typeof(ExtendedVariantInterop).ModInterop();

        public override void Unload() { }
    }

    [ModExportName("ExtendedVariantMode")]
    public static class ExtendedVariantInterop
    {
        public static readonly Dictionary<string, float> Values = new();

        public static void TriggerFloatVariant(string variant, float value, bool revertOnDeath)
        {
            Values[variant] = value;
            Console.WriteLine(string.Create(CultureInfo.InvariantCulture, $"variant {variant} = {value}"));
            if (variant == "GameSpeed")
                Engine.TimeRate = value;
        }
    }
}
