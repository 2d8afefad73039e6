/*
 * Fronts the in-game HUD: it fades its whole canvas group in or out and forwards health, dash and
 * boss calls to two health bars and a dash indicator. Show makes only the panel visible. The
 * player's health bar and dash indicator keep whatever state they had until their own Show methods
 * are called, and the boss bar is forced hidden. Each fade kills the previous one first, so rapid
 * Show/Hide calls never leave two tweens driving alpha.
 */
using DG.Tweening;
using UnityEngine;

namespace UI
{
    public sealed class CharacterHUD : GameScreen
    {
        [SerializeField] private HudHealthBar healthBar;
        [SerializeField] private HudHealthBar bossHealthBar;
        [SerializeField] private HudDashIndicator dashIndicator;
        [SerializeField] private CanvasGroup canvasGroup;

        private Tweener fadeTween;

        #region ScreenInterface
        public override void Show()
        {
            fadeTween?.Kill();
            fadeTween = canvasGroup.DOFade(1f, 0.3f)
                .SetEase(Ease.OutQuad)
                .OnComplete(() =>
                {
                    // Input is enabled only once the fade-in finishes, so half-transparent HUD
                    // elements don't take clicks.
                    canvasGroup.interactable = true;
                    canvasGroup.blocksRaycasts = true;
                });
            bossHealthBar.Hide(instant: true);
        }

        public override void Hide()
        {
            fadeTween?.Kill();

            fadeTween = canvasGroup.DOFade(0f, 0.3f)
                .SetEase(Ease.InQuad)
                .OnComplete(() =>
                {
                    // Raycasts stay blocked throughout the fade-out and are released only at its
                    // end.
                    canvasGroup.interactable = false;
                    canvasGroup.blocksRaycasts = false;
                });
            healthBar.Hide();
            bossHealthBar.Hide(instant: true);
            dashIndicator.Hide();
        }
        #endregion

        #region Custom
        public void ShowHealthBar(bool instant = false)
        {
            healthBar.Show(instant);
        }

        public void HideHealthBar(bool instant = false)
        {
            healthBar.Hide(instant);
        }

        public void ShowDashIndicator(bool instant = false)
        {
            dashIndicator.Show(instant);
        }

        public void HideDashIndicator(bool instant = false)
        {
            dashIndicator.Hide(instant);
        }

        public void SetHealth(float normalized)
        {
            // The bar ignores this while it is hidden; use SetHealthInstant or
            // ShowHealthBarWithExpand to set a value before or while showing.
            healthBar.SetValue(normalized);
        }

        public void ShowHealthBarWithExpand(float normalized)
        {
            healthBar.ShowWithExpand(normalized);
        }

        public void SetHealthInstant(float normalized)
        {
            healthBar.SetValueInstant(normalized);
        }

        // current - количество заряженных зарядов
        // max - максимальное количество зарядов
        public void SetDashCharges(int current, int max)
        {
            dashIndicator.SetCharges(current, max);
        }

        // цикл перезарядки
        public void SetDashRecovery(float progress)
        {
            dashIndicator.SetRecoveryProgress(progress);
        }
        #endregion
        #region Boss
        public void SetBossHealth(float normalized) => bossHealthBar.SetValue(normalized);
        /// <summary>
        /// Reveals the boss bar at full value with a horizontal expand.
        /// </summary>
        public void ShowBossHealthBar() => bossHealthBar.ShowWithExpand(1f);
        public void HideBossHealthBar() => bossHealthBar.Hide();
        #endregion
    }
}
