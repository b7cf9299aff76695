/*
 * Holds compile-time constants that name the game build, the engine build and the savegame format
 * number.
 */
namespace DawnOfMan
{
    public class Definitions
    {
        public const string VersionNumber = "0.5.2";
        public const string UnityVersion = "2017.3.1";
        public const int SavegameVersion = 26;
    }
}
