/*
 * Persistent startup object that registers the scenario list in ServiceLocator, shows the loading
 * screen, and starts loading build index 1 additively. Destroying it clears every registered
 * service.
 */
using EnemyIsYou.Scenarios;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EnemyIsYou
{
    public class Bootstrapp : MonoBehaviour
    {
        public ScenarioList Scenarios;

        void Start()
        {
            DontDestroyOnLoad(gameObject);

            // Регистрируем данные сценариев до загрузки любой игровой сцены
            ServiceLocator.Register(Scenarios);


            LoadingScreen loadingScreen = LoadingScreen.Instance;
            loadingScreen.Show(true);

            AsyncOperation op = SceneManager.LoadSceneAsync(1, LoadSceneMode.Additive);
            
            loadingScreen.SetFakeProgress(3f, 33);
        }

        private void OnDestroy()
        {
            ServiceLocator.Clear();
        }
    }
}
