/*
 * Settings type for the module; it declares no options.
 */
using Monocle;

namespace Celeste.Mod.dravevik
{
    public class dravevikModuleSettings : EverestModuleSettings
    {

    }
}
