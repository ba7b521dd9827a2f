using UnityEngine;

public class CatSpawner : MonoBehaviour
{
    // One cat a type: Cats[type - 1].
    public GameObject[] Cats;

    private float SinceLastSpawn;


    /// <summary>
    /// While the round runs, every SpawnCatSpeedCoeff seconds (int)SpawnCatAmountCoeff cats are put
    /// under this panel. While the one cat bonus runs, only target cats come.
    /// </summary>
    private void Update()
    {
        if (!GlobalControl.Instance.GameIsRunning)
        {
            return;
        }

        SinceLastSpawn += Time.deltaTime;
        if (SinceLastSpawn < GlobalControl.Instance.SpawnCatSpeedCoeff)
        {
            return;
        }
        SinceLastSpawn = 0;

        for (int i = 0; i < (int)GlobalControl.Instance.SpawnCatAmountCoeff; i++)
        {
            int catType = Random.Range(1, 4);
            if (GlobalControl.Instance.OneCatBonusActive)
            {
                catType = GlobalControl.Instance.TargetCatType;
            }

            GameObject cat = Instantiate(Cats[catType - 1], transform);
            cat.SetActive(true);
        }
    }

}
