/*
 * Keeps two toggles in step: changes here are pushed to the master, and each frame copies the
 * master's state back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
	public class ToggleSync : MonoBehaviour
	{
		public void OnValueChanged(bool b)
		{
			this.masterToggle.isOn = b;
		}

		public void Update()
		{
			this.thisToggle.isOn = this.masterToggle.isOn;
		}

		public Toggle thisToggle;

		public Toggle masterToggle;
	}
}
