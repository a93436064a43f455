/*
 * Shows the number of uncollected achievements on a counter, and swaps it for a plain button when
 * none are left. Start sets the first state. Update polls the achievement system every frame but
 * only changes the objects when the count differs from the cached _count.
 */
using UnityEngine;

public class CounterAchieves : MonoBehaviour
{

	int _count = 0;
	public GameObject Button;

	public GameObject ButtonBlick;
	public GameObject Counter;

	void Start()
	{
		int uncolectedCount = MyAchievementSystem.Instance.GetUncollectedAchievements().Count;
		_count = uncolectedCount;
            
		if (uncolectedCount > 0)
		{
			Counter.GetComponent<tk2dTextMesh>().text = uncolectedCount.ToString();
			Button.SetActive(false);
			Counter.SetActive(true);
		}
		else
		{
			Button.SetActive(true);
			Counter.SetActive(false);
		}
            
	}

	void Update()
	{
		int uncolectedCount = MyAchievementSystem.Instance.GetUncollectedAchievements().Count;
        // Comparing against the cached count avoids rewriting the text every frame.
        if (uncolectedCount != _count)
        {
            _count = uncolectedCount;
            if (uncolectedCount > 0)
            {
                Counter.GetComponent<tk2dTextMesh>().text = uncolectedCount.ToString();
                Button.SetActive(false);
                Counter.SetActive(true);
            }
            else
            {
                Button.SetActive(true);
                Counter.SetActive(false);
            }
        }
	}
}
