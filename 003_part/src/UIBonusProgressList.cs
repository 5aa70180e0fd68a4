using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System.Collections.ObjectModel;

using BRANOLIO.Extensions.UnityEngine;

public class UIBonusProgressList : MonoBehaviour
{	
	public UIBonusProgress BonusProgressPrefab;
	
	public QuizGUI m_QuizManager ;

	[SerializeField]
	protected int _maxResults;

	[SerializeField]
	protected int _firstResult;

	protected bool _wasPressed;

	protected GameObject m_FirstGameobject ;
	
	protected GameObject m_LastGameobject ;

	protected List<BonusProgress> _list = new List<BonusProgress>();

	protected List<UIBonusProgress> _bonusProgress = new List<UIBonusProgress>();

	#region Properties

	public int MaxResults
	{
		get
		{
			return _maxResults;
		}

		set
		{
			if (_maxResults != value)
			{
				_maxResults = value;
				UpdateWidget();
			}
		}
	}

	#endregion
	
	#region Methods

	public virtual ReadOnlyCollection<BonusProgress> GetBonus()
	{
		return new ReadOnlyCollection<BonusProgress>(_list);
	}

	public virtual int GetFirstResult()
	{
		return _firstResult;
	}

	/// <summary>
	/// Null entries are dropped, and the first result is kept within the new list. Any change
	/// rebuilds every row.
	/// </summary>
	public virtual void SetBonus(IEnumerable<BonusProgress> bonus)
	{
		_list.Clear();
		if (bonus != null)
		{
			foreach (var result in bonus)
			{
				if (result != null)
				{
					_list.Add(result);
				}
			}
		}

		_firstResult = NormalizeFirstResult(_firstResult);
		UpdateWidget();
	}

	public virtual void SetFirstResult(int firstResult)
	{
		firstResult = NormalizeFirstResult(firstResult);
		if (_firstResult != firstResult)
		{
			_firstResult = firstResult;
			UpdateWidget();
		}
	}
	
	/// <summary>
	/// With items, the result is clamped to the range from 0 to count - _maxResults. For
	/// example, count 10 and max 4 allows values 0 to 6. An empty list gives -1.
	/// </summary>
	protected virtual int NormalizeFirstResult(int firstResult)
	{
		int count = _list.Count;

		if (count > 0)
		{
			if (firstResult > count - _maxResults)
			{
				firstResult = count - _maxResults;
			}
			
			if (firstResult < 0)
			{
				firstResult = 0;
			}
		}
		else
		{
			firstResult = -1;
		}

		return firstResult;
	}
	
	/// <summary>
	/// Destroys all rows and creates them again from _list starting at _firstResult. Rows stack
	/// downward, one prefab height apart, starting one height below the root.
	/// </summary>
	protected virtual void UpdateWidget()
	{
		if (BonusProgressPrefab != null)
		{
			// Remove all the child game objects
            for (int i = _bonusProgress.Count - 1; i >= 0; i--)
            {
                Destroy(_bonusProgress[i].gameObject);
                _bonusProgress.RemoveAt(i);
            }

			GameObject root = gameObject;
			GameObject bonusProgressPrefab = BonusProgressPrefab.gameObject;
			// This changes the layer on the prefab object itself, so clones inherit the root's
			// layer.
			bonusProgressPrefab.SetLayersRecursively(root.layer, true);
			
			// Get every element height
			Bounds bounds = (BonusProgressPrefab.transform).CalculateAbsoluteWidgetBounds(true);
			float height = bounds.size.y;
			
			// Get the number of element we need to show
			int count = _list.Count;
			if (MaxResults > 0 && MaxResults < count)
			{
				count = MaxResults;
			}								
			
			// Instanciate and show the element
			for(int index = 0; index < count; index++)
			{
				//Instanciate object
				GameObject bonusProgress = NGUITools.AddChild(root, bonusProgressPrefab);
				UIBonusProgress bonusProgressUI = bonusProgress.GetComponent<UIBonusProgress>();
				bonusProgressUI.m_QuizManager = m_QuizManager;
				
				//Set Position
				bonusProgressUI.BonusProgress = _list[index + _firstResult];
				Vector3 localPosition = bonusProgress.transform.localPosition;
				localPosition.y = (- index - 1) * height;
				bonusProgress.transform.localPosition = localPosition;

				// Add the new element to the list
				_bonusProgress.Add(bonusProgressUI);
				
				// Make all the elements draggables if they are more than 4
				if (count > 4) 
				{
					// Set the first and the last Gameobject of the Scroll
					if (index == 0) 
					{
						m_FirstGameobject = bonusProgress;
					} 
					if (index == count - 1) 
					{
						m_LastGameobject = bonusProgress;
					}
					
					
					// Set DragObject component for the scroll
					DragObject dragComponent = bonusProgress.GetComponent<DragObject>();

					if (dragComponent == null)
					{
						dragComponent = bonusProgress.AddComponent<DragObject>();
						
						dragComponent.dragMovement = Vector3.up;
						dragComponent.dragEffect = DragObject.DragEffect.Momentum;
						dragComponent.momentumAmount = 100f;
						dragComponent.restrictWithinPanel = true;
					}
					dragComponent.target = transform;
				}									
			}
		}
	}
	#endregion
}
