/*
 * Shows two settings of a wrapped TelvoTix_Project in a property grid, ordered by the
 * PropertyOrder values 0 and 10 under the PropertySorter converter.
 */
namespace VallaRio {
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using TelvoTix;
    using ObroVel;

    /// <summary>
    /// Wraps a TelvoTix_Project for a property grid; the setter writes straight into the wrapped
    /// project.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(PropertySorter))]
    public class TelvoTixProjectProperties {

        TelvoTix_Project project;

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Project")]
        [PropertyOrder(0)]
        public string Name {
            // With no setter, the grid shows the project name as read-only.
            get {
                return project.Name;
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Project")]
        [PropertyOrder(10)]
        [System.ComponentModel.DisplayName("SBP Transmission Rate")]
        [System.ComponentModel.Description("Smart Broadcast Protocol Transmission Rate in milliseconds")]
        public ushort SBPTransmissionRate {
            get {
                return project.SBPTransmissionRate;
            }
            // Any ushort from 0 to 65535, zero included, is passed on unchecked.
            set {
                project.SBPTransmissionRate = value;
            }
        }

        /// <summary>
        /// The project is held by reference, so each getter reads its live state, and a null
        /// project makes both getters throw.
        /// </summary>
        public TelvoTixProjectProperties(TelvoTix_Project project) {
            this.project = project;
        }
    }
}
