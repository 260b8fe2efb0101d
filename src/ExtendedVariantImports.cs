/*
 * Import slot for Extended Variant Mode's exported TriggerFloatVariant, filled when ModInterop
 * runs.
 */
using System;
using MonoMod.ModInterop;

namespace Celeste.Mod.dravevik
{
    [ModImportName("ExtendedVariantMode")]
    public static class ExtendedVariantImports
    {
        public static Action<string, float, Boolean> TriggerFloatVariant;
    }
}
