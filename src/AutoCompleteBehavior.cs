using System.Windows.Forms;

namespace HRExtractorBases
{
    // Suggestions while typing (the combo's AutoCompleteMode) come from the combo's own items.
    class AutoCompleteBehavior
    {
        public AutoCompleteBehavior(ComboBox cbb)
        {
            cbb.AutoCompleteSource = AutoCompleteSource.ListItems;
        }
    }
}
