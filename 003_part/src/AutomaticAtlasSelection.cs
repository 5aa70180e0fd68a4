/*
 * Picks, for each reference atlas, the highest-resolution variant the device can load and sets it
 * as that atlas's replacement. Init reads the device limit from the MaxTextureSize singleton and
 * runs only when called explicitly; entries or variants with missing atlases are skipped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AutomaticAtlasSelection : MonoBehaviour
{
	public List<AtlasInformation> Atlas = new List<AtlasInformation>();
	
	[Serializable]
	public class AtlasResolution
	{
		public int MaxTextureSize;
		
		public UIAtlas Atlas;
		
		public AtlasResolution() : this(1024, null)
		{
		}
		
		public AtlasResolution(int maxTextureSize, UIAtlas atlas)
		{
			MaxTextureSize = maxTextureSize;
			Atlas = atlas;
		}
	}
	
	[Serializable]
	public class AtlasInformation
	{
		public UIAtlas ReferenceAtlas;
		
		public List<AtlasResolution> Resolutions;
		
		public AtlasInformation() : this(null, null)
		{
			
		}
		
		/// <summary>
		/// Copies the given resolutions into a fresh list and drops null entries; a null sequence
		/// yields an empty list.
		/// </summary>
		public AtlasInformation(UIAtlas referenceAtlas, IEnumerable<AtlasResolution> resolutions)
		{
			ReferenceAtlas = referenceAtlas;
			
			Resolutions = new List<AtlasResolution>();
			if (resolutions != null) 
			{
				foreach (AtlasResolution resolution in resolutions)
				{
					if (resolution != null)
					{
						Resolutions.Add(resolution);
					}
				}
			}
		}
	}
	
	public virtual void Init()
	{
		Debug.Log("AutomaticAtlasselectionInit");
		
		if (Atlas == null) 
		{
			return;
		}
		
		int maxTextureSize = MonoBehaviourSingleton<MaxTextureSize>.Instance.GetMaxTextureSize();
		
		foreach (AtlasInformation atlasInfo in Atlas)
		{
			if (atlasInfo == null || atlasInfo.ReferenceAtlas == null || atlasInfo.Resolutions == null) 
			{
				continue;
			}
			
			UIAtlas replacement = null;
			int bestMaxTextureSize = int.MinValue;
			
			foreach (AtlasResolution resolution in atlasInfo.Resolutions)
			{
				if (resolution == null || resolution.Atlas == null) 
				{
					continue;
				}
				
				// Keeps the largest size that is not above the device limit, and the strict
				// comparison means the first of several equal sizes wins. With a limit of 2048 and
				// sizes 1024, 4096 and 2048, the 2048 variant is chosen.
				if (resolution.MaxTextureSize > bestMaxTextureSize &&
				    resolution.MaxTextureSize <= maxTextureSize) 
				{
					bestMaxTextureSize = resolution.MaxTextureSize;
					replacement = resolution.Atlas;
				}
			}
			
			// If no variant fits, the existing replacement is left untouched.
			if (bestMaxTextureSize > 0 && replacement != null) 
			{
				atlasInfo.ReferenceAtlas.replacement = replacement;
			}
		}
	}
}
