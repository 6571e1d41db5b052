/*
 * A trait icon that also carries inspector-set flags for the attack directions it stands for,
 * exposed as read-only properties.
 */
using UnityEngine;
using TCG.Properties;

namespace TCG.Battle
{
	public class AttackIconPresenter : TraitIconPresenter
	{
		#pragma warning disable 169, 414
		[SerializeField] private bool left;
		[SerializeField] private bool middle;
		[SerializeField] private bool right;
		#pragma warning restore

		public bool Left { get { return left; } }
		public bool Middle { get { return middle; } }
		public bool Right { get { return right; } }
	}
}
