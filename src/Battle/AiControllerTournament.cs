/*
 * Adds nothing to AiControllerRegular; it is only a separate type.
 */
using UnityEngine;
using TCG.Properties;
using TCG.Model;

namespace TCG.Battle
{
	public class AiControllerTournament : AiControllerRegular
	{
	}
}
