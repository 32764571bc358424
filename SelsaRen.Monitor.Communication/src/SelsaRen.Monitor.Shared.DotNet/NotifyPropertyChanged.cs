using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Newtonsoft.Json;

namespace SelsaRen.Monitor.Shared.DotNet
{
    /// <summary>
    /// Base of data objects that raise PropertyChanged and validate their data annotations.
    /// </summary>
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True when a data annotation of a property of this object fails.
        /// </summary>
        [JsonIgnore]
        public bool HasErrors
        {
            get
            {
                var results = new List<ValidationResult>();
                return !Validator.TryValidateObject(this, new ValidationContext(this, null, null), results, true);
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the property in the expression, e.g. Notify(() => Name).
        /// </summary>
        protected void Notify<T>(Expression<Func<T>> property)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property.GetMemberInfo().Name));
            }
        }
    }
}
