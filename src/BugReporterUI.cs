/*
 * Drives a bug report form: Send starts SendRoutine, which validates the fields, optionally
 * captures a screenshot with the dialog hidden, serializes the current game, asks BugReporter for
 * the upload request, sends it and shows the success or error panel. _sending blocks new sends
 * from the first click, while _request exists only during the upload itself, and Update copies its
 * progress into uploadProgress. OnDisable stops the routine and resets both flags so the form can
 * be used again.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;

namespace ProjectAutomata {

	public class BugReporterUI : MonoBehaviour {

		private const string SAVEGAME_NAME = "Savegame.sav";

		[Header("Form Config")]
		public bool sendScreenshot = false;

		[Header("UI Reference")]
		public BugReporter bugreporter;
		public RectTransform responseOkRect;
		public RectTransform responseErrorRect;
		public TMP_Text responseErrorText;
		public TMP_InputField titleField;
		public TMP_InputField nameField;
		public TMP_InputField emailField;
		public TMP_InputField descriptionField;
		public CanvasGroup canvasGroup;

		[Header("DEBUG")]
		public float uploadProgress;

		private UnityWebRequest _request;
		/// <summary>
		/// True from Send until SendRoutine ends, covering validation, screenshot and savegame
		/// steps before _request exists.
		/// </summary>
		private bool _sending;

		public bool validation = true;

		[Header("Validation")]
		public int titleMinLength = 10;
		public int nameMinLength = 10;
		public int descriptionMinLength = 30;

		public bool isUploading {
			get { return _request != null; }
		}

		public string uploadState {
			get;
			private set;
		}

		/// <summary>
		/// Also true while the savegame is being created, when uploadState is set but no request
		/// exists yet.
		/// </summary>
		public bool showUploadState {
			get { return isUploading || !string.IsNullOrEmpty(uploadState); }
		}

		[Header("Runtime Text")]
		[TextArea]
		public string creatingSavegameString = "Creating Savegame";

		[TextArea]
		public string uploadingReportString = "Uploading Report";

		[TextArea]
		public string validationError = "Invalid form data: {0}";
		[TextArea]
		public string fieldLengthError = "'{0}' has to be at least {1} characters long";

		[Multiline]
		public string titleFieldName = "Title";
		[Multiline]
		public string nameFieldName = "Username";
		[Multiline]
		public string descriptionFieldName = "Description";

		[TextArea]
		public string networkError = "Network Error: {0} {1}";
		[TextArea]
		public string genericError = "Unknown error!";

		public void SetSendScreenshot(bool sendScreenshot) {
			this.sendScreenshot = sendScreenshot;
		}

		/// <summary>
		/// Ignored while a send is in progress, so repeated clicks do not start parallel uploads.
		/// </summary>
		public void Send() {
			if(isUploading || _sending)
				return;

			_sending = true;
			StartCoroutine(SendRoutine());
		}

		private Texture2D CaptureScreenshot() {
			Texture2D tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			tex.Apply();

			return tex;
		}

		private IEnumerator SendRoutine() {
			if(validation && !Validate()) {
				_sending = false;
				yield break;
			}

			Texture2D screenshot = null;
			if(sendScreenshot) {
				// The dialog is made transparent and the routine waits for the end of the frame,
				// so ReadPixels reads a frame drawn without it; the finally block restores the
				// alpha on success and failure alike.
				canvasGroup.alpha = 0;
				yield return new WaitForEndOfFrame();

				try {
					screenshot = CaptureScreenshot();
				}catch(Exception ex) {
					Debug.LogException(ex);
					ShowError(genericError);
					_sending = false;
					yield break;
				}finally {
					canvasGroup.alpha = 1;
				}

				yield return null;
			}

			uploadProgress = 0;
			uploadState = creatingSavegameString;
			// WaitForSecondsRealtime counts unscaled time, so this pause also ends while
			// Time.timeScale is 0.
			yield return new WaitForSecondsRealtime(0.2f);

			// Any exception from serializing the savegame or building the request shows
			// genericError and releases _sending. The yields stay outside this try block because
			// C# does not allow yield return inside a try that has a catch clause.
			try {
				var savegame = Savegame.Serialize(ManagerBehaviour<SavegameManager>.instance.CreateSavegame(), SavegameHeader.Create(SAVEGAME_NAME));

				_request = bugreporter.ReportBug(titleField.text, descriptionField.text,
					nameField.text, emailField.text, savegame, screenshot);
			} catch(Exception ex) {
				Debug.LogException(ex);
				ShowError(genericError);
				_sending = false;
				yield break;
			}

			uploadState = uploadingReportString;

			yield return _request.SendWebRequest();

			// Network failures and HTTP error status codes both go to networkError, formatted with
			// the response code and the error text.
			if(!_request.isNetworkError && !_request.isHttpError) {
				responseOkRect.gameObject.SetActive(true);
			} else {
				ShowError(networkError, _request.responseCode, _request.error);
			}

			// Clearing _request ends isUploading and stops Update reading progress; the empty
			// uploadState makes showUploadState false.
			_request = null;
			_sending = false;
			uploadState = string.Empty;
		}

		/// <summary>
		/// The &amp;&amp; chain stops at the first failing field, so only one error is shown at a
		/// time.
		/// </summary>
		private bool Validate() {
			return ValidateField(titleField, titleMinLength, titleFieldName)
			&& ValidateField(nameField, nameMinLength, nameFieldName)
			&& ValidateField(descriptionField, descriptionMinLength, descriptionFieldName);
		}

		private bool ValidateField(TMP_InputField input, int minLength, string fieldName) {
			// The trimmed text is written back into the field. A title "  Crash  " becomes
			// "Crash", length 5, below titleMinLength 10, and the error reads "Invalid form data:
			// 'Title' has to be at least 10 characters long".
			input.text = input.text.Trim();
			if(input.text.Length < minLength) {
				string reason;
				try {
					reason = string.Format(fieldLengthError, fieldName, minLength);
				} catch(FormatException) {
					reason = fieldLengthError;
				}
				ShowError(validationError, reason);

				return false;
			}

			return true;
		}

		/// <summary>
		/// Bad braces or too few arguments make string.Format throw FormatException; the raw string
		/// is then shown instead.
		/// </summary>
		private void ShowError(string error, params object[] formatParams) {
			string message;
			try {
				message = string.Format(error, formatParams);
			} catch(FormatException) {
				message = error;
			}

			responseErrorText.text = message;
			responseErrorRect.gameObject.SetActive(true);
		}

		public void Clear() {
			titleField.text = string.Empty;
			descriptionField.text = string.Empty;
			// Only the title and description are cleared; name and email keep their text.
			uploadState = string.Empty;
		}

		private void OnDisable() {
			Clear();
			StopAllCoroutines(); // coroutines are bound to the dialog's lifetime not the gameobject's
			_request = null;
			_sending = false;
		}

		/// <summary>
		/// Copies the request's upload progress each frame while a request exists.
		/// </summary>
		private void Update() {
			if(isUploading) {
				uploadProgress = _request.uploadProgress;
			}
		}
	}
}
