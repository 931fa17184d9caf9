using Selsania.Flux.Core.Collections;

namespace Selsania.Flux.Core.UI.Interfaces
{
    /// <summary>
    /// A pane of the setup wizard: loads from and saves to the wizard's settings.
    /// </summary>
    public interface IWizardPane
    {
        void Initialise(BaseDictionary settings);
        bool FinishForm(BaseDictionary settings);
    }
}
