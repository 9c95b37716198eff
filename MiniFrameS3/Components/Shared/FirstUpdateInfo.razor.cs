/*
 * Static notice shown before a module has ever been synchronised from the source system. It asks
 * the user to press Aktualizovat to start the first download. It also warns that this first run
 * can be long and that the app should stay in the foreground until it finishes.
 */
#nullable disable

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace MiniFrameS3.Components.Shared
{
    public class FirstUpdateInfo : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<div style=\"padding: 8px; border-radius: 5px;\"><p>Zatím nebyla provedena aktualizace dat z Money, klepněte nyní na tlačítko <span style=\"color:white;\"><b>Aktualizovat</b></span> a proveďte prvotní synchronizaci tohoto modulu.</p> <p><span style=\"color:darkorange\"><b>Upozornění: první aktualizace může trvat delší dobu, vyčkejte na kompletní stažení dat a po dobu aktualizace se, prosím, nepřepínejte do jiné aplikace či režimu spánku.</b></span> Každá další aktualizace pak stahuje pouze nové a změněné záznamy a celý proces již trvá výrazně kratší dobu.</p></div>");
        }
    }
}
