/*
 * Holds a customer's numeric id, full name, email address and country as plain get/set properties
 * with no validation or defaults beyond zero and null.
 */
namespace Daldebex.Common
{
    public class CustomerDetails
    {
        private int id;
        private string fullName, emailAddress, country;

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Country
        {
            get { return country; }
            set { country = value; }
        }

        public string FullName
        {
            get { return fullName; }
            set { fullName = value; }
        }

        public string EmailAddress
        {
            get { return emailAddress; }
            set { emailAddress = value; }
        }
    }
}
