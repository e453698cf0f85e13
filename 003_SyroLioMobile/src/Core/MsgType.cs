/*
 * Enumerates three message kinds, whose values run 0 to 2 as declared.
 */
namespace SyroLio.Mobile.Core
{
    public enum MsgType
    {
        Information,
        Avertissement,
        Erreur
    }
}
