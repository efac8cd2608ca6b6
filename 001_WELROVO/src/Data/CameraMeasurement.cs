/*
 * Holds one named measurement value with its units; the setters are private, so values are fixed
 * at construction, and the parameterless form gives zero with an empty name and units.
 */
namespace WELROVO.Data
{
    public class CameraMeasurement
    {
        public double Value
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public string Units
        {
            get;
            private set;
        }

        public CameraMeasurement()
        {
            Value = 0;
            Units = "";
            Name = "";
        }

        public CameraMeasurement(double value, string name, string units)
        {
            Value = value;
            Units = units;
            Name = name;
        }
    }
}
