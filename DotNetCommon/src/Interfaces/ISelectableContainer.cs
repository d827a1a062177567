/*
 * Contract for a container that exposes its selected items and can select, deselect or clear them.
 */
using System.Collections.Generic;

namespace DotNetCommon.Interfaces {
	public interface ISelectableContainer {
		IEnumerable<ISelectable> ISelectedItems { get; }
		void SelectItem(ISelectable item, bool isSingleSelection = false);
		void DeSelectItem(ISelectable item);
		void DeSelectAll();
	}
}
