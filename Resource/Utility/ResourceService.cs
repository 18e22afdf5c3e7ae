/*
 * Gives bindings one shared Resources instance through the static Current property, and raises
 * PropertyChanged for Resources after a culture switch so every bound string is read again in the
 * new culture.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Resource.Utility
{
    public class ResourceService : INotifyPropertyChanged
    {
        private readonly Resource.Properties.Resources resources = new Resource.Properties.Resources();

        public ResourceService()
        {
        }

        private static readonly ResourceService current = new ResourceService();

        public static ResourceService Current
        {
            get
            {
                return current;
            }
        }

        public Resource.Properties.Resources Resources
        {
            get
            {
                return resources;
            }
        }

        public void ChangeCulture(string name)
        {
            // Culture is static on the Resources class, so this affects every instance; an unknown
            // culture name makes GetCultureInfo throw before any notification is raised.
            Resource.Properties.Resources.Culture =
                System.Globalization.CultureInfo.GetCultureInfo(name);
            // The name is passed explicitly because CallerMemberName would otherwise supply
            // ChangeCulture.
            this.RaisePropertyChanged("Resources");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
