/*
 * Entity Framework context exposing the session, location, cycle, sample, calibration and
 * verification tables; "name=Database" makes it take the connection string named Database from the
 * application configuration.
 */
using WELROVO.Models;
using System.Data.Entity;

namespace WELROVO.Data
{
    public class DataContext : DbContext
    {
        public DataContext()
            : base("name=Database")
        {

        }

        public virtual DbSet<Session> Sessions { get; set; }

        public virtual DbSet<Location> Locations { get; set; }

        public virtual DbSet<Cycle> Cycles { get; set; }

        public virtual DbSet<Sample> Samples { get; set; }

        public virtual DbSet<Calibration> Calibrations { get; set; }

        public virtual DbSet<Verification> Verifications { get; set; }

        public virtual DbSet<VerificationSample> VerificationSamples { get; set; }
    }
}
