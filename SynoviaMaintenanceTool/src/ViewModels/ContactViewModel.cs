/*
 * Offers a fixed list of countries, each paired with a contact value, and forwards a tap on any
 * entry to the contact utility's e-mail call. Every CountryUrlItem raises ContactRequested from
 * its ContactCommand. The view model subscribes to all of them in its constructor, and OnContact
 * passes the tapped item's Url to ContactByEmail. Several countries share the same value.
 */
using Synovia.Core.Contact;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
    public class ContactViewModel : BaseViewModel
    {
        public ObservableCollection<CountryUrlItem> CountryList { get; } = new ObservableCollection<CountryUrlItem>();

        readonly IContactUtility contactUtility;



        public ContactViewModel(IContactUtility contactUtility)
        {
            this.contactUtility = contactUtility;

            CountryList.Add(new CountryUrlItem("Australia", "service.au@support.example"));
            CountryList.Add(new CountryUrlItem("Belgium", "service.nl@support.example"));
            CountryList.Add(new CountryUrlItem("China", "service.cn@support.example"));
            CountryList.Add(new CountryUrlItem("Denmark", "service.dk@support.example"));
            CountryList.Add(new CountryUrlItem("Finland", "technicalservice@support.example"));
            CountryList.Add(new CountryUrlItem("France", "service.fr@support.example"));
            CountryList.Add(new CountryUrlItem("Germany", "service.de@support.example"));
            CountryList.Add(new CountryUrlItem("India", "service.in@support.example"));
            CountryList.Add(new CountryUrlItem("Luxemburg", "service.nl@support.example"));
            CountryList.Add(new CountryUrlItem("Netherlands", "service.nl@support.example"));
            CountryList.Add(new CountryUrlItem("Norway", "service.no@support.example"));
            CountryList.Add(new CountryUrlItem("Poland", "service.pl@support.example"));
            CountryList.Add(new CountryUrlItem("Russia", "service.ru@support.example"));
            CountryList.Add(new CountryUrlItem("Sweden", "service.se@support.example"));
            CountryList.Add(new CountryUrlItem("United Kingdom", "service.uk@support.example"));
            CountryList.Add(new CountryUrlItem("Other", "technicalservice@support.example"));

            // Subscribing after all items are added wires each listed item once; items added to
            // CountryList later would not be wired.
            foreach (var item in CountryList)
            {
                item.ContactRequested += OnContact;
            }
        }

        private void OnContact(object sender, ContactEventArgs e)
        {
            // The string sent is whatever the item was built with; no check is made here.
            contactUtility.ContactByEmail(e.Item.Url);
        }
    }

    public class CountryUrlItem
    {
        public string Url { get; }
        public string Country { get; }

        /// <summary>
        /// Arguments come country first, then the value exposed as Url.
        /// </summary>
        public CountryUrlItem(string country, string url)
        {
            Country = country;
            Url = url;
        }

        public event EventHandler<ContactEventArgs> ContactRequested;

        /// <summary>
        /// Each read builds a new Command bound to Contact.
        /// </summary>
        public ICommand ContactCommand => new Command(Contact);

        void Contact()
        {
            // The null-conditional invoke means a tap does nothing when there is no subscriber.
            ContactRequested?.Invoke(this, new ContactEventArgs(this));
        }
    }

    public class ContactEventArgs : EventArgs
    {
        public CountryUrlItem Item { get; }
        public ContactEventArgs(CountryUrlItem item)
        {
            Item = item;
        }
    }
}
