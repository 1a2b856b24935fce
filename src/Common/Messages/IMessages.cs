using System;
using System.Collections.Generic;
using Microsoft.Maui.ApplicationModel;
using IxnoTo.EltaNix.Models.Account;

namespace IxnoTo.EltaNix.Common.Messages
{
    /// <summary>
    /// Indicates that log in has completed.
    /// </summary>
    public class LoginCompletedMessage
    {
        /// <summary>
        /// The results are fixed at construction. Only a getter is exposed, so the reference cannot
        /// be replaced later.
        /// </summary>
        private LoginResults _LoginResults;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:IxnoTo.EltaNix.Common.Messages.LoginCompletedMessage"/> class.
        /// </summary>
        /// <param name="results">The results.</param>
        public LoginCompletedMessage(LoginResults results) {
            // A null argument is stored as given, and Results then returns null.
            _LoginResults = results;

        }

        /// <summary>
        /// Gets the results.
        /// </summary>
        /// <value>The results.</value>
        public LoginResults Results { get { return _LoginResults; } }
    }

    /// <summary>
    /// Indicates that logout has completed.
    /// </summary>
    public class LogoutCompletedMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:IxnoTo.EltaNix.Common.Messages.LogoutCompletedMessage"/> class.
        /// </summary>
        public LogoutCompletedMessage()
        {
        }
    }

    /// <summary>
    /// Indicates that the server sync has completed.
    /// </summary>
    public class ServerSyncCompletedMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:IxnoTo.EltaNix.Common.Messages.ServerSyncCompletedMessage"/> class.
        /// </summary>
        public ServerSyncCompletedMessage()
        {
        }
    }
    /// <summary>
    /// Indicates that someone wants to know the current location.
    /// </summary>
    public class LocationMessage
    {
        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        /// <value>The latitude.</value>
        public double Latitude { get; set; }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        /// <value>The longitude.</value>
        public double Longitude { get; set; }

        /// <summary>
        /// Gets or sets the accuracy.
        /// </summary>
        /// <value>The accuracy.</value>
        public double? Accuracy { get; set; }

        /// <summary>
        /// Gets or sets the time of the fix.
        /// </summary>
        /// <value>The location time.</value>
        public DateTimeOffset? LocationTime { get; set; }
    }

    /// <summary>
    /// Indicates that a new action menu should be rendered based upon the commands list.
    /// </summary>
    public class ActionMenuActivationMessage
    {
        /// <summary>
        /// The commands
        /// </summary>
        public List<MenuCommand> Commands = new List<MenuCommand>();
    }

    /// <summary>
    /// Defines a command for an action menu.
    /// </summary>
    public class MenuCommand
    {
        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        /// <value>The priority.</value>
        public int Priority { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>The command.</value>
        public System.Windows.Input.ICommand Command { get; set; }

        /// <summary>
        /// Gets or sets the order.
        /// </summary>
        /// <value>The order.</value>
        public Microsoft.Maui.Controls.ToolbarItemOrder Order { get; set; } = Microsoft.Maui.Controls.ToolbarItemOrder.Primary;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
        public bool IsEnabled { get; set; } 

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public string Icon { get; set; }
    }

    /// <summary>
    /// Instructs the application to start up the background service, if appropriate for the platform.
    /// </summary>
    public class StartServiceMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StartServiceMessage"/> class.
        /// </summary>
        public StartServiceMessage()
        {
        }
    }

    /// <summary>
    /// Instructs the application to stop the background service, if appropriate for the platform.
    /// </summary>
    public class StopServiceMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StopServiceMessage"/> class.
        /// </summary>
        public StopServiceMessage()
        {
        }
    }

    /// <summary>
    /// This class has no access modifier, so it is internal to this assembly.
    /// </summary>
    class NoteEditMessage
    {
        /// <summary>
        /// Both NoteEditMessage and NoteSaveMessage carry FieldID. It is the only value the two
        /// types have in common.
        /// </summary>
        public string FieldID { get; set; }
        public string Content { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Both length limits are short. Nothing here checks that MinLength does not exceed
        /// MaxLength.
        /// </summary>
        public short MinLength { get; set; }
        public short MaxLength { get; set; }

        /// <summary>
        /// This holds the Type of the hosting view, not a view instance.
        /// </summary>
        public Type HostViewType { get; set; }
    }

    /// <summary>
    /// This class is internal as well. It carries only the field identifier and the content.
    /// </summary>
    class NoteSaveMessage
    {
        public string FieldID { get; set; }
        public string Content { get; set; }
    }

    /// <summary>
    /// Message is producde on Group visits when client selection is changed (intended mostly for group visit note tasks - launch notes when client selection changes)
    /// </summary>
    public class GroupClientSelectionMessage
    {
        /// <summary>
        /// This is the visit whose client selection changed.
        /// </summary>
        public Models.Visits.Visit Visit { get; set; }

        /// <summary>
        /// This has no default value, so it is null unless the sender assigns it.
        /// </summary>
        public Action OnSaved { get; set; }
    }
}
