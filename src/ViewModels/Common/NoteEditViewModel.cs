using System;
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Messages;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Views;
using IxnoTo.EltaNix.Views.Visits;
using CommunityToolkit.Mvvm.Messaging;
using IxnoTo.EltaNix.Common.Extensions;

namespace IxnoTo.EltaNix.ViewModels.Common
{
	/// <summary>
	/// A ViewModel for editing a note field.  It listens for note edit messages and can be shared by any page that hosts
	/// the note edit view.
	/// </summary>
	internal class NoteEditViewModel : BaseViewModel
	{
		private bool _IsOpen;
		private string _Content;
		private string _NoteTitle;
		private short _MinLength;
		/// <summary>
		/// A zero max length means no limit: MaxLength then reports short.MaxValue (32767) and
		/// HasMaxLength is false. A zero min length means no minimum.
		/// </summary>
		private short _MaxLength;

		/// <summary>
		/// Front-end event to detect when the note control is opened.
		/// </summary>
		internal event EventHandler<EventArgs> OnOpen;

		/// <summary>
		/// Get the minimum length of characters that need to be entered into the note
		/// </summary>
		public short MinLength { get { return _MinLength; } }

		/// <summary>
		/// Does this note have a minimum length?
		/// </summary>
		public bool HasMinLength { get { return _MinLength > 0; } }

		/// <summary>
		/// Maximum allowed length of the note
		/// </summary>
		public short MaxLength { get { return _MaxLength.DefaultIfZero(short.MaxValue); } }

		/// <summary>
		/// Does this note have a maximum length?
		/// </summary>
		public bool HasMaxLength { get { return _MaxLength > 0; } }

		/// <summary>
		/// The ID of the field that was used to call this screen.  We need to keep this, so that the control that called it
		/// known which field to set.  This allows more than one control to use the same edit note control, as long as we keep
		/// track of the field ID.
		/// </summary>
		internal string FieldID { get; set; }

		/// <summary>
		/// Constructor
		/// </summary>
		internal NoteEditViewModel(Microsoft.Maui.Controls.View view)
		{
			// Setup a listener to get messages that tell us when a new note should be displayed
			WeakReferenceMessenger.Default.Register<NoteEditMessage>(this, (r, m) =>
			{
				// See if the note edit message host type is equivalent to the control who is trying to fire two or more note edits at once.  We need the
				// host view type, because if Visit Detail and Group Visit pages are open at the same time and someone presses a note.  Two edit
				// windows appear without the host view type.  This just tells us that if visit detail fired this event, that means that its meant for
				// visit detail and not group visit page or any other page.
				var desiredViewType = view.FindClosestParentOfType(typeof(VisitDetailPage), typeof(VisitGroupClientPage))?.GetType();
				// Only messages for this view's own host page are handled. The host is the closest
				// VisitDetailPage or VisitGroupClientPage ancestor. With neither ancestor, the
				// type is null and only messages with a null host type match.
				if (desiredViewType != m.HostViewType)
				{
					return;
				}

				// it is.  continue to show the note edit window.  
				IsOpen = true;
				// IsOpen was already set above, so OnOpen handlers run before this message's
				// content, title and limits are applied.
				Content = m.Content;
				NoteTitle = m.Title;
				FieldID = m.FieldID;
				// The limits are written to the fields directly, so the properties derived from
				// them are raised by hand below.
				_MinLength = m.MinLength;
				_MaxLength = m.MaxLength;
				OnPropertyChanged(nameof(MaxLength));
				OnPropertyChanged(nameof(MinLength));		
				OnPropertyChanged(nameof(HasMaxLength));
				OnPropertyChanged(nameof(HasMinLength));
				OnPropertyChanged(nameof(MinLengthMet));
				OnPropertyChanged(nameof(NotMinLengthMet));
			});
		}

		/// <summary>
		/// Is the note edit window open?
		/// </summary>
		public bool IsOpen
		{
			get => _IsOpen;
			set
			{
				// OnOpen fires only on a change from closed to open. A second message arriving
				// while open does not fire it again.
				if (_IsOpen != value)
				{
					_IsOpen = value;
					OnPropertyChanged(nameof(IsOpen));

					if (value == true && OnOpen != null)
					{
						OnOpen(null, new EventArgs());
					}
				}
			}
		}

		/// <summary>
		/// Content of the note that we should load in.
		/// </summary>
		public string Content
		{
			get => _Content;
			set
			{
				// A content change also changes the count and the minimum check, so those are
				// raised with it.
				_Content = value;
				OnPropertyChanged(nameof(Content));
				OnPropertyChanged(nameof(CharacterCount));
				OnPropertyChanged(nameof(MinLengthMet));
				OnPropertyChanged(nameof(NotMinLengthMet));
			}
		}

		/// <summary>
		/// The title, usually bound to a field label, of the field, that is being edited.
		/// </summary>
		public string NoteTitle
		{
			get => _NoteTitle;
			set
			{
				_NoteTitle = value;
				OnPropertyChanged(nameof(NoteTitle));
			}
		}

		/// <summary>
		/// Gets the number of characters entered into the note.
		/// </summary>
		public int CharacterCount
		{
			get
			{
				if (string.IsNullOrEmpty(_Content))
				{
					return 0;
				}
				return _Content.Length;
			}
		}

		/// <summary>
		/// If there is a minimum length stated, determine if the user has typed the minimum.
		/// </summary>
		public bool MinLengthMet
        {
			get
            {
				// With MinLength 10, a 9 character note gives false. With MinLength 0, any content
				// passes, including none.
				return !(HasMinLength) || (CharacterCount >= MinLength);
            }
        }
		/// <summary>
		/// Can't Ok, the minimum character count has not been met.
		/// </summary>
		public bool NotMinLengthMet
        {
			get
            {
				return !MinLengthMet;
            }
        }

	}
}
