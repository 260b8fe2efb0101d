/*
 * Checks what loading the mod leaves: its module registered last with a verbose log level,
 * settings and an empty ring list. The ExtendedVariants imports are filled, so setting GameSpeed
 * to 0.5 also sets Engine.TimeRate.
 */
using Celeste.Mod;
using Celeste.Mod.dravevik;
using ExtendedVariants;
using Monocle;

public class ModuleTests : HostTest
{
    [Fact]
    public void LoaderRegistersTheModuleWithAnEmptySessionAndFillsTheImports()
    {
        Assert.Same(dravevikModule.Instance, Everest.Modules.Last());
        Assert.Equal(LogLevel.Verbose, Logger.Levels[nameof(dravevikModule)]);
        Assert.NotNull(dravevikModule.Settings);
        Assert.Empty(dravevikModule.Session.collectedRings);

        ExtendedVariantImports.TriggerFloatVariant("GameSpeed", 0.5f, true);
        Assert.Equal(0.5f, ExtendedVariantInterop.Values["GameSpeed"]);
        Assert.Equal(0.5f, Engine.TimeRate);
    }
}
