/*
 * Silences, restores and fades the attached AudioSource while remembering the level to return to;
 * Mute, both fades and the Volume setter share _originalVolume as that remembered level.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(AudioSource))]
public class MuteAudioSource : MonoBehaviour {
	
	protected float _originalVolume = 1f;
	
	public float Volume {
		get {
			return _originalVolume;
		}
		set {
			_originalVolume = Mathf.Clamp01(value);
			audio.volume = _originalVolume;
		}
	}
	
	public virtual void Mute(bool mute) {
		if (mute) {
			// Muting an already silent source keeps the stored level, so unmuting restores the
			// earlier one.
			if (this.audio.volume > 0f) {
				_originalVolume = this.audio.volume;
				this.audio.volume = 0f;
			}
		} else {
			this.audio.volume = _originalVolume;
		}
	}
	
	public virtual IEnumerator FadeIn(float time) {
		// The fade runs only from silence; an audible source is left as it is.
		if (this.audio.volume < float.Epsilon) {
			float t = 0f;
			while (t < 1f) {
				t = Mathf.Clamp01(t + Time.deltaTime/time);
				this.audio.volume = Mathf.Lerp(0f, _originalVolume, t);
				yield return null;
			}
		}
	}
	
	public virtual IEnumerator FadeOut(float time) {
		if (this.audio.volume > 0f) {
			_originalVolume = this.audio.volume;
			float t = 0f;
			while (t < 1f) {
				t = Mathf.Clamp01(t + Time.deltaTime/time);
				this.audio.volume = Mathf.Lerp(_originalVolume, 0f, t);
				yield return null;
			}
		}
	}
}
