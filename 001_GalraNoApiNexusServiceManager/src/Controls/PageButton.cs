using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalraNo.Api.Nexus.ServiceManager.Commands;

namespace GalraNo.Api.Nexus.ServiceManager.Controls
{
    /// <summary>
    /// A navigation button a page puts in the main window's button bar: its text, the side it
    /// sits on and the action it runs. Enabled and Visibility may be changed while it is shown.
    /// </summary>
    public class PageButton : INotifyPropertyChanged
    {
        private bool _enabled = true;
        private Visibility _visibility = Visibility.Visible;

        public PageButton(Action action, string text, ButtonAlignment alignment = ButtonAlignment.Left)
            : this(text, alignment)
        {
            Command = new DelegateCommand(_ => action());
        }

        /// <summary>
        /// For asynchronous actions; the task is awaited, so its exception reaches the dispatcher.
        /// </summary>
        public PageButton(Func<Task> action, string text, ButtonAlignment alignment = ButtonAlignment.Left)
            : this(text, alignment)
        {
            Command = new DelegateCommand(async _ => await action());
        }

        private PageButton(string text, ButtonAlignment alignment)
        {
            Text = text;
            Alignment = alignment;
        }

        public string Text { get; }

        public ButtonAlignment Alignment { get; }

        public ICommand Command { get; }

        public bool Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                OnPropertyChanged();
            }
        }

        public Visibility Visibility
        {
            get => _visibility;
            set
            {
                _visibility = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
