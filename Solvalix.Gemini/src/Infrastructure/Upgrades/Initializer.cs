/*
 * Creates or upgrades the database once per process. Under a static lock, DatabaseCreator.Upgrade
 * is called first. Only when it returns null or "0" is a chain of upgraders built, and each link
 * gets a script name, the version it reaches, the version it starts from and the link before it.
 * Upgrade is then called on the newest link. Initialized turns true only after that chain call
 * returns, and an exception from any step leaves the method.
 */
namespace Solvalix.Gemini.Infrastructure.Upgrades
{
    /// <summary>
    /// Runs database creation and upgrades once per process, under a lock.
    /// </summary>
    public class Initializer
    {
        /// <summary>
        /// Static, so calls from every thread share one lock and the creator and chain never run
        /// twice at the same time.
        /// </summary>
        private static readonly object _synchObj = new object();

        /// <summary>
        /// This method sets it to true only after the upgrade chain returns; it is public, so other
        /// code can read or change it.
        /// </summary>
        public static bool Initialized = false;

        public static void Initialize()
        {
            try
            {
                // A lock statement releases the lock even when a step throws, so a failed run does
                // not block later calls.
                lock (_synchObj)
                {
                    // Checked inside the lock, so a thread that waited while another finished the
                    // chain returns here instead of running it again.
                    if (Initialized)
                        return;

                    var dbCreator = new DatabaseCreator();
                    // Any result other than null or "0" skips the whole chain below and leaves
                    // Initialized false.
                    var result = dbCreator.Upgrade();

                    // Upgrades run when creation was not needed or failed. After a fresh create,
                    // Initialized stays false, so the next call runs the upgrades.
                    if (result == null || result == "0") //update didnt happen
                    {
                        //GEMINI UPGRADE
                        var upgrade51 = new BaseUpgrader("Upgrade_v5-1-2.sql", "5.1.2", "5.1.0", new BaseUpgrader());
                        // Each link starts from the version the link before it reaches. For
                        // example, this one starts at "5.1.2", which upgrade51 reaches. The first
                        // link starts at "5.1.0" and is given a bare BaseUpgrader as its previous
                        // link.
                        var upgrade52 = new BaseUpgrader("Upgrade_v5-1-3.sql", "5.1.3", "5.1.2", upgrade51);
                        var upgrade53 = new BaseUpgrader("Upgrade_v5-1-5.sql", "5.1.5", "5.1.3", upgrade52);
                        var upgrade54 = new BaseUpgrader("Upgrade_v5-1-6.sql", "5.1.6", "5.1.5", upgrade53);
                        var upgrade55 = new BaseUpgrader("Upgrade_v5-1-9.sql", "5.1.9", "5.1.6", upgrade54);
                        var upgrade56 = new BaseUpgrader("Upgrade_v5-3.sql", "5.3.0", "5.1.9", upgrade55);
                        var upgrade57 = new BaseUpgrader("Upgrade_v5-4-2.sql", "5.4.2", "5.3.0", upgrade56);
                        var upgrade58 = new BaseUpgrader("Upgrade_v5-4-3.sql", "5.4.3", "5.4.2", upgrade57);
                        var upgrade59 = new BaseUpgrader("Upgrade_v5-4-4.sql", "5.4.4", "5.4.3", upgrade58);
                        var upgrade60 = new BaseUpgrader("Upgrade_v6-0-0.sql", "6.0.0", "5.4.4", upgrade59);
                        var upgrade61 = new BaseUpgrader("Upgrade_v6-1-0.sql", "6.1.0", "6.0.0", upgrade60);
                        var upgrade62 = new BaseUpgrader("Upgrade_v6-2-0.sql", "6.2.0", "6.1.0", upgrade61);
                        var upgrade621 = new BaseUpgrader("Upgrade_v6-2-1.sql", "6.2.1", "6.2.0", upgrade62);
                        var upgrade622 = new BaseUpgrader("Upgrade_v6-2-2.sql", "6.2.2", "6.2.1", upgrade621);
                        var upgrade63 = new BaseUpgrader("Upgrade_v6-3-0.sql", "6.3.0", "6.2.2", upgrade622);
                        var upgrade631 = new BaseUpgrader("Upgrade_v6-3-1.sql", "6.3.1", "6.3.0", upgrade63);
                        var upgrade64 = new BaseUpgrader("Upgrade_v6-4-0.sql", "6.4.0", "6.3.1", upgrade631);
                        var upgrade641 = new BaseUpgrader("Upgrade_v6-4-1.sql", "6.4.1", "6.4.0", upgrade64);
                        var upgrade642 = new BaseUpgrader("Upgrade_v6-4-2.sql", "6.4.2", "6.4.1", upgrade641);                        
                        var upgrade65 = new BaseUpgrader("Upgrade_v6-5-0.sql", "6.5.0", "6.4.2", upgrade642);
                        var upgrade66 = new BaseUpgrader("Upgrade_v6-6-0.sql", "6.6.0", "6.5.0", upgrade65);
                        var upgrade67 = new BaseUpgrader("Upgrade_v6-7-0.sql", "6.7.0", "6.6.0", upgrade66);
                        var upgrade671 = new BaseUpgrader("Upgrade_v6-7-1.sql", "6.7.1", "6.7.0", upgrade67);
                        var upgrade68 = new BaseUpgrader("Upgrade_v6-8-0.sql", "6.8.0", "6.7.1", upgrade671);
                        var upgrade681 = new BaseUpgrader("Upgrade_v6-8-1.sql", "6.8.1", "6.8.0", upgrade68);
                        var upgrade682 = new BaseUpgrader("Upgrade_v6-8-2.sql", "6.8.2", "6.8.1", upgrade681);
                        var upgrade683 = new BaseUpgrader("Upgrade_v6-8-3.sql", "6.8.3", "6.8.2", upgrade682);
                        var upgrade684 = new BaseUpgrader("Upgrade_v6-8-4.sql", "6.8.4", "6.8.3", upgrade683);

                        var upgrade685 = new BaseUpgrader("Upgrade_v6-8-5.sql", "6.8.5", "6.8.4", upgrade684);
                        var upgrade69 = new BaseUpgrader("Upgrade_v6-9-0.sql", "6.9.0", "6.8.5", upgrade685);
                        // 6.9.0 to 6.10.0 uses Upgrade693, which carries code beyond the SQL
                        // script.
                        var upgrade610 = new Upgrade693("Upgrade_v6-10-0.sql", "6.10.0", "6.9.0", upgrade69);

                        // Starts at "6.10.0", the version the Upgrade693 link reaches, so that
                        // link fits into the chain like a plain BaseUpgrader.
                        var upgrade70 = new BaseUpgrader("Upgrade_v7-0-0.sql", "7.0.0", "6.10.0", upgrade610);
                        var upgrade71 = new BaseUpgrader("Upgrade_v7-1-0.sql", "7.1.0", "7.0.0", upgrade70);
                        var upgrade721 = new BaseUpgrader("Upgrade_v7-2-0.sql", "7.2.0", "7.1.0", upgrade71);
                        var upgrade73 = new BaseUpgrader("Upgrade_v7-3-0.sql", "7.3.0", "7.2.0", upgrade721);
                        var upgrade74 = new BaseUpgrader("Upgrade_v7-4-0.sql", "7.4.0", "7.3.0", upgrade73);
                        var upgrade75 = new BaseUpgrader("Upgrade_v7-5-0.sql", "7.5.0", "7.4.0", upgrade74);

                        // A new version goes at the end: its fromVersion must equal the previous
                        // link's version, and this call must move to it.
                        upgrade75.Upgrade();
                        // Not reached if the chain throws, so the flag stays false and a later
                        // call tries the whole run again.
                        Initialized = true;
                    }
                }
            }
            catch { throw; } //errors reach the caller
        }
    }
}
