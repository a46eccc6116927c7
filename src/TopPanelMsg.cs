/*
 * Holds one entry's text and two display flags as properties that notify listeners, such as data
 * bindings. Each setter stores the value and then raises PropertyChanged with that property's
 * name, so bound views refresh after every assignment.
 */
using System.Net.Sockets;
using System.Windows;
using System.Windows.Threading;

using System.IO;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Windows.Shell;

using System.Management;
using System.Windows.Media.Animation;
using System.Runtime.Versioning;
using System.Linq.Expressions;
using System.IO.Ports;
using System.Windows.Controls.Primitives;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;

using System.Windows.Controls;
using Path = System.IO.Path;
using MoonSharp.Interpreter.Loaders;

namespace zenvaRex
{
    public class TopPanelMsg : INotifyPropertyChanged
    {
        private bool _IsSectionHeader;
        /// <summary>
        /// No equality check is made, so assigning the current value still raises a change
        /// notification.
        /// </summary>
        public bool IsSectionHeader
        {
            get { return _IsSectionHeader; }
            set
            {
                _IsSectionHeader = value;
                OnPropertyChanged("IsSectionHeader");
            }
        }

        private bool _IsHeading;
        public bool IsHeading
        {
            get { return _IsHeading; }
            set
            {
                _IsHeading = value;
                OnPropertyChanged("IsHeading");
            }
        }

        /// <summary>
        /// Null is allowed, and assigning it is announced like any other value.
        /// </summary>
        private string? _ItemString;
        public string? ItemString
        {
            get { return _ItemString; }
            set
            {
                _ItemString = value;
                OnPropertyChanged("ItemString");
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// The name passed must match the property name exactly, or listeners watching that
        /// property are not notified.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            // Copying to a local keeps the null check and the call on the same delegate, even if
            // subscribers change in between.
            PropertyChangedEventHandler? handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

    }


    }
