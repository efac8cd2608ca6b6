using System.Collections.Generic;

namespace WELROVO.Models
{
    /// <summary>
    /// A named list of location names, shown by its name in lists.
    /// </summary>
    public class LocationsTemplate
    {
        public string Name { get; set; }
        public List<string> Locations { get; set; }

        public LocationsTemplate(string name, List<string> locations)
        {
            Name = name;
            Locations = locations;
        }

        /// <summary>
        /// A copy of the names, in order.
        /// </summary>
        public List<string> LocationsNames()
        {
            return new List<string>(Locations);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
