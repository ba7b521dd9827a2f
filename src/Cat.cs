using UnityEngine;

public class Cat : MonoBehaviour
{
    public int CatType;

    private float LifeTime;


    /// <summary>
    /// A cat not clicked within SpawnCatSpeedCoeff seconds leaves. A target cat that leaves costs a
    /// life.
    /// </summary>
    private void Update()
    {
        LifeTime += Time.deltaTime;
        if (LifeTime > GlobalControl.Instance.SpawnCatSpeedCoeff)
        {
            if (CatType == GlobalControl.Instance.TargetCatType)
            {
                GlobalControl.Instance.TargetCatLoosed++;
            }
            Destroy(gameObject);
        }
    }

    // The cat's button handler.
    public void OnCatClick()
    {
        if (CatType == GlobalControl.Instance.TargetCatType)
        {
            GlobalControl.Instance.TotalScore += GlobalControl.Instance.ScorePlusAmount;
        }
        Destroy(gameObject);
    }

}
