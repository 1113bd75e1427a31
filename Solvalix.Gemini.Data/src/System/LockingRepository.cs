/*
 * Coordinates named locks on entities in two layers: a short-lived application lock keyed by the
 * record's LockKey serializes attempts, and a row in gemini_systemlocks holds the lock until it is
 * deleted or its expiry passes. A caller takes a lock with ObtainLock, can move its expiry with
 * TimeOutLock or ExpireLock, and removes it with ReleaseLock. An existing row is replaced only
 * once its expiry has passed. ObtainLock reports failure by returning null and adding messages to
 * the instance's Logs, so callers read Logs after a null result.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Extensibility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solvalix.Gemini.Data.System
{
    /// <summary>
    /// Each instance keeps its own Logs, so messages from separate instances are not shared.
    /// </summary>
    public class LockingRepository
    {
        public LockingRepository() => Logs = new List<string>();

        public List<string> Logs { get; private set; }

        /// <summary>
        /// Builds an in-memory record only, stamping Created with the current UTC time; nothing is
        /// written here. Variant lets several locks coexist for one entity type and reference id,
        /// and a null expiry means the lock never lapses on its own.
        /// </summary>
        public static LockingRecord CreateLock(LockEntityTypes entityType, int referenceId, int variant = 0,
            string details = "", DateTime? expiry = null)
        {
            return new LockingRecord
            {
                EntityType = entityType,
                ReferenceId = referenceId,
                Variant = variant,
                Details = details,
                Created = DateTime.UtcNow,
                Expiry = expiry
            };
        }

        public LockingRecord ObtainLock(LockEntityTypes entityType, int referenceId, int variant = 0, DateTime? expiry = null)
        {
            var record = CreateLock(entityType, referenceId, variant, string.Empty, expiry);

            return ObtainLock(record);
        }

        /// <summary>
        /// Passes ignoreExpiry as false, so the row is deleted only if its expiry has already
        /// passed; a lock still in force, or one with no expiry, stays in place.
        /// </summary>
        public bool ReleaseLock(LockEntityTypes entityType, int referenceId, int variant = 0)
        {
            return ReleaseLock(CreateLock(entityType, referenceId, variant), false);
        }

        /// <summary>
        /// Returns the first matching row, or null when no lock row exists for that key.
        /// </summary>
        public LockingRecord GetLock(LockEntityTypes entityId, int referenceId, int variant)
        {
            var sql = "SELECT * FROM gemini_systemlocks WHERE entitytype = @EntityType AND  ReferenceId = @ReferenceId AND variant = @Variant";

            var current = SQLService.Instance.RunQuery<LockingRecord>(sql, new
            {
                EntityType = entityId,
                ReferenceId = referenceId,
                Variant = variant
            });

            return current.FirstOrDefault();
        }

        public LockingRecord ObtainLock(LockingRecord record)
        {
            // The outer catch turns any failure to create or take the application lock into a null
            // result with a log line.
            try
            {
                var sqlAppLock = SQLService.Instance.CreateApplicationLock(record.LockKey);

                // Waits up to three seconds for the application lock and disposes it when the
                // block ends, so the insert and any conflict handling run inside its scope.
                using (var appLock = sqlAppLock.TakeLock(TimeSpan.FromSeconds(3)))
                {
                    var sql = @"INSERT INTO gemini_systemLocks (entityType, referenceId, variant, details, created, expiry)
                                VALUES (@EntityType, @ReferenceId, @Variant, @Details, @Created, @Expiry)";

                    try
                    {
                        // An insert failure is treated as a possible existing lock: the catch
                        // looks up the current row for the same key.
                        SQLService.Instance.ExecuteQuery(sql, record);
                    }
                    catch (Exception ex)
                    {
                        var current = GetLock(record.EntityType, record.ReferenceId, record.Variant);

                        if (current != null)
                        {
                            // A null expiry counts as DateTime.MaxValue, so a lock with no expiry
                            // is never treated as stale. For example, a row expiring at 10:05 UTC
                            // that is checked at 10:00 rejects the new lock, while at 10:06 it is
                            // replaced.
                            if ((current.Expiry ?? DateTime.MaxValue) >= DateTime.UtcNow)
                            {
                                Logs.Add("Could not insert lock key to the database " + record.LockKey + " " + ex.Message);
                                Logs.Add("Previous lock has not expired, rejecting new lock.");
                                return null;
                            }
                            else
                            {
                                // The stale row is deleted regardless of expiry and the
                                // application lock is released before the recursive call, so the
                                // retry can take the application lock again and insert the new
                                // row.
                                ReleaseLock(record, true);
                                sqlAppLock.ReleaseLock();
                                Logs.Add("Retrieved current Locking Info, removed current DB Lock, SP_GetAppLock and call for new lock");
                                return ObtainLock(record);
                            }
                        }

                        // No lock row was found, so the insert failed for another reason and the
                        // lock is refused.
                        Logs.Add("Could not insert lock key to the database " + record.LockKey + " " + ex.Message);
                        return null;
                    }

                    return record;
                }
            }
            catch (Exception ex)
            {
                Logs.Add("Lock failed due to SP GetAppLock failure. - " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// With ignoreExpiry false, only rows whose expiry has passed are removed. A null Expiry
        /// never satisfies the SQL comparison, so such rows are removed only with ignoreExpiry
        /// true.
        /// </summary>
        public bool ReleaseLock(LockingRecord record, bool ignoreExpiry = false)
        {
            var sql = "DELETE FROM gemini_systemlocks WHERE EntityType = @EntityType AND ReferenceId = @ReferenceId AND  variant = @Variant";


            if (!ignoreExpiry)
            {
                // Expiry is compared with the database server's UTC clock, matching the UTC
                // expiries written by this class.
                sql += " AND Expiry < GETUTCDATE()";
            }

            SQLService.Instance.ExecuteQuery(sql, record);

            // Returns true whether or not any row was deleted.
            return true;
        }

        /// <summary>
        /// Sets the expiry on both the passed record and the stored row to now plus the given
        /// minutes. Zero makes the lock stale at once, so a later ObtainLock can replace it and a
        /// plain ReleaseLock can delete it once the server clock has moved past it.
        /// </summary>
        public void TimeOutLock(LockingRecord record, int minutes)
        {
            record.Expiry = DateTime.UtcNow.AddMinutes(minutes);

            var sql = "UPDATE gemini_systemlocks SET Expiry = @Expiry WHERE EntityType = @EntityType AND ReferenceId = @ReferenceId AND  variant = @Variant";

            SQLService.Instance.ExecuteQuery(sql, record);
        }

        /// <summary>
        /// Builds a fresh record with variant 0 and times it out with zero minutes, making that
        /// lock stale immediately.
        /// </summary>
        public void ExpireLock(LockEntityTypes reportGeneration, int cardId)
        {
            TimeOutLock(CreateLock(reportGeneration, cardId), 0);
        }
    }

    /// <summary>
    /// Carries one lock's identity and timing. Its property names match the SQL parameters, so the
    /// record itself is passed as the parameter object.
    /// </summary>
    public class LockingRecord
    {
        public int ReferenceId { get; set; }
        public int Variant { get; set; }
        public LockEntityTypes EntityType { get; set; }
        public string Details { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Expiry { get; set; }

        /// <summary>
        /// Joins entity type, reference id and variant with hyphens: reference 42 and variant 0
        /// give the enum name followed by -42-0. This string names the application lock.
        /// </summary>
        public string LockKey
        {
            get { return string.Format("{0}-{1}-{2}", EntityType, ReferenceId, Variant); }
        }
    }
}
