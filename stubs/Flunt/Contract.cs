// Stand-in for the Flunt library (Flunt.Validations), which NuGet does not serve here:
// only the validations that the project calls. Each failed rule adds a notification.
using System;
using Flunt.Notifications;

namespace Flunt.Validations
{
    public class Contract : Notifiable
    {
        public Contract Requires() => this;

        private Contract Check(bool ok, string property, string message)
        {
            if (!ok)
                AddNotification(property, message);
            return this;
        }

        public Contract IsTrue(bool value, string property, string message) => Check(value, property, message);
        public Contract IsNotNull(object value, string property, string message) => Check(value != null, property, message);
        public Contract IsNotNullOrEmpty(string value, string property, string message) => Check(!string.IsNullOrEmpty(value), property, message);
        public Contract HasLen(string value, int len, string property, string message) => Check((value ?? "").Length == len, property, message);
        public Contract HasMinLen(string value, int min, string property, string message) => Check((value ?? "").Length >= min, property, message);
        public Contract IsBetween(int value, int from, int to, string property, string message) => Check(value >= from && value <= to, property, message);
        public Contract IsGreaterThan(int value, int comparer, string property, string message) => Check(value > comparer, property, message);
        public Contract IsGreaterOrEqualsThan(int value, int comparer, string property, string message) => Check(value >= comparer, property, message);
    }
}
