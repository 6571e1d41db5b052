/*
 * Tab content with no behaviour beyond TabContentView's showing and hiding.
 */
using TCG.UI.TabSystem;

namespace TCG.UI
{
	public class GlobalView : TabContentView
	{
		
	}
}
