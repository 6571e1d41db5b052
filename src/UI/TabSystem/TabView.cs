/*
 * Keeps exactly one tab active, or none when ActiveTabIndex is -1, by pairing each button in
 * orderedTabButtonViews with the content view at the same index. The two lists must line up, and
 * content entries may be null. Awake picks the starting tab from the saved preference, the default
 * tab or the last tab. Every later change goes through UpdateActiveTab, which hides the old
 * content, shows the new one, saves the index and raises TabIndexChangedEvent.
 */
using System;
using System.Collections.Generic;
using TCG.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI.TabSystem
{
	[RequireComponent(typeof(CanvasGroup))]
	public class TabView : MonoBehaviour
	{
		public delegate void TabIndexChangedEventHandler(int oldIndex, int newIndex);

		/// <summary>
		/// Raised after ActiveTabIndex already holds the new value; handlers receive the previous
		/// index as oldIndex, and either index may be -1.
		/// </summary>
		public event TabIndexChangedEventHandler TabIndexChangedEvent;

		void FireTabIndexChangedEvent(int oldIndex)
		{
			if (TabIndexChangedEvent != null)
			{
				TabIndexChangedEvent(oldIndex, ActiveTabIndex);
			}
		}

		[SerializeField]
		TabButtonView defaultTab;
		/// <summary>
		/// Set at the end of Awake; EnableTabs and DisableTabs use the canvas group that Awake
		/// fetches, so callers check this first.
		/// </summary>
		public bool Awoken { get; private set; }

		public int ActiveTabIndex { get; private set; }

		[SerializeField, Tooltip("Storage key for persisting the selected tab. Set to null or \"\" to not persist the selected tab.")]
		string savedTabKey;

		[SerializeField]
		List<TabButtonView> orderedTabButtonViews;

		[SerializeField]
		List<TabContentView> orderedTabContentViews;

		private CanvasGroup _canvasGroup;

		void Awake()
		{
			_canvasGroup = GetComponent<CanvasGroup>();

			ActiveTabIndex = GetInitiallyActiveTabIndex();

			int len = orderedTabButtonViews.Count;
			for (int i = 0; i < len; i++)
			{
				TabButtonView view = orderedTabButtonViews[i];
				
				bool shouldBeActive = i == ActiveTabIndex;
				if (view.IsActive != shouldBeActive)
				{
					view.Toggle(false);
				}

				TabContentView cv = orderedTabContentViews[i];
				if (cv != null)
				{
					if (cv.IsShown != shouldBeActive)
					{
						cv.ShowContent(shouldBeActive);
					}
				}
			}

			Awoken = true;
		}

		public void SelectTab(int index)
		{
			// An index of -1 clears the active tab; any other out-of-range index is ignored.
			if (index < -1 || index >= orderedTabButtonViews.Count)
			{
				return;
			}

			if (index == -1)
			{
				UpdateActiveTab();
			}
			else
			{
				UpdateActiveTab(orderedTabButtonViews[index]);
			}
		}

		public void SetTabEnabled(int index, bool enabled)
		{
			if (index < 0 || index >= orderedTabButtonViews.Count)
			{
				return;
			}

			orderedTabButtonViews[index].interactable = enabled;
			// Enabling a tab while none is active makes it active. Disabling the active tab moves
			// to the nearest enabled tab, or to none when no other tab is enabled.
			if (enabled && ActiveTabIndex == -1)
			{
				UpdateActiveTab(orderedTabButtonViews[index]);
			}
			else if (!enabled && index == ActiveTabIndex)
			{
				int closestTabIndex = FindClosestEnabledTab(index);
				UpdateActiveTab(closestTabIndex >= 0 ? orderedTabButtonViews[closestTabIndex] : null);
			}
		}

		public void OnTabButtonClicked(TabButtonView tabButtonView)
		{
			UpdateActiveTab(tabButtonView);
		}

		public void EnableTabs(int activateIndex = -1)
		{
			// Remembered so the start tab is restored only when the bar was locked before this
			// call.
			bool initial = _canvasGroup.interactable;
			_canvasGroup.interactable = true;

			// if desired, switch to requested tab
			if (activateIndex != -1)
			{
				SelectTab(activateIndex);
			}

			// if not intially interactable and didn't switch tabs, activate the start tab
			if (!initial && activateIndex == -1)
			{
				SelectTab(GetInitiallyActiveTabIndex());
			}
		}

		public void DisableTabs()
		{
			_canvasGroup.interactable = false;
			UpdateActiveTab();
		}

		int GetDefaultTabIndex()
		{
			int lastIndex = orderedTabButtonViews.Count - 1;
			if (defaultTab != null)
			{
				// IndexOf gives -1 when defaultTab is not in the list, and the clamp turns that
				// into the first tab; with no defaultTab the last tab is used.
				return Mathf.Clamp(orderedTabButtonViews.IndexOf(defaultTab), 0, lastIndex);
			}

			return lastIndex;
		}

		int GetInitiallyActiveTabIndex()
		{
			int lastIndex = orderedTabButtonViews.Count - 1;
			
			if (!string.IsNullOrEmpty(savedTabKey))
			{
				int savedIndex = RootController.Instance.GamePreferences.GetLastSelectedTab(savedTabKey);
				if (savedIndex == -1)
				{
					return GetDefaultTabIndex();
				}
				else
				{
					// A saved index past the end is clamped to the last tab, and a disabled tab is
					// swapped for its nearest enabled neighbour; any corrected value is written
					// back.
					int clampedIndex = Mathf.Clamp(savedIndex, -1, lastIndex);
					if (!orderedTabButtonViews[clampedIndex].interactable)
					{
						clampedIndex = FindClosestEnabledTab(clampedIndex);
					}

					if (savedIndex != clampedIndex)
					{
						RootController.Instance.GamePreferences.SetLastSelectedTab(savedTabKey, clampedIndex);
					}
					return clampedIndex;
				}
			}
			
			return GetDefaultTabIndex();
		}

		int FindClosestEnabledTab(int index)
		{
			int minIndex = 0;
			int maxIndex = orderedTabButtonViews.Count - 1;
			int offset = 1;

			// Searches outward from index, checking the lower neighbour before the upper one at
			// each distance, so ties go to the lower tab and index itself is never returned.
			// Example: with tabs 0 to 4, searching from 2 with tab 1 disabled, offset 1 rejects 1
			// and returns 3. Returns -1 when no other tab is enabled.
			while (index - offset >= minIndex || index + offset <= maxIndex)
			{
				if (index - offset >= minIndex 
					&& orderedTabButtonViews[index - offset].interactable)
				{
					return index - offset;
				}
				
				if (index + offset <= maxIndex 
					&& orderedTabButtonViews[index + offset].interactable)
				{
					return index + offset;
				}

				offset++;
			}

			return -1;
		}

		void UpdateActiveTab(TabButtonView newTab = null)
		{
			int oldIndex = ActiveTabIndex;
			int newIndex = newTab == null ? -1 : orderedTabButtonViews.IndexOf(newTab);

			// Re-selecting the active tab, or clearing when nothing is active, changes nothing and
			// fires no event.
			if (oldIndex == newIndex)
			{
				return;
			}
			
			if (oldIndex != -1)
			{
				orderedTabButtonViews[oldIndex].Toggle(true);
				
				if (orderedTabContentViews[oldIndex] != null)
				{
					orderedTabContentViews[oldIndex].ShowContent(false);
				}
			}

			if (newTab != null)
			{
				ActiveTabIndex = newIndex;
				newTab.Toggle(true);
				
				if (orderedTabContentViews[newIndex] != null)
				{
					orderedTabContentViews[newIndex].ShowContent(true);
				}

				// update the stored last selected tab
				if (!string.IsNullOrEmpty(savedTabKey))
				{
					RootController.Instance.GamePreferences.SetLastSelectedTab(savedTabKey, newIndex);
				}
			}
			else
			{
				ActiveTabIndex = -1;
			}

			FireTabIndexChangedEvent(oldIndex);
		}
	}
}
