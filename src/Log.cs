/*
 * Builds a numbered column of text lines from a template when the scene starts, then lets other
 * code overwrite a line by its index; SetString works only after Start has filled the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class Log : MonoBehaviour
{
    public GameObject StringTemplate;
    public int StringsCount = 20;
    public Vector2 StartPos = new Vector2(000, 000);
    public float YOffset = 60.0f;

    private List<GameObject> ListStrings = new List<GameObject>();

    public void SetString(string _text, int number)
    {
        // number must be between 0 and StringsCount - 1, or the list indexer throws.
        ListStrings[number].GetComponent<LogString>().SetString(_text);
    }

    void Start()
    {
        for (int i = 0; i < StringsCount; i++)
		{
            GameObject newString = MonoBehaviour.Instantiate(StringTemplate) as GameObject;
            Vector3 startPos = new Vector3(StartPos.x, StartPos.y - (i * YOffset), 0);
		
			newString.transform.position = startPos;
		    newString.transform.parent = this.gameObject.transform;
		    newString.GetComponent<LogString>().SetString(i.ToString() + ". "); 
            // Clones of an inactive template start inactive, so each one is switched on here.
            newString.SetActive(true);
            ListStrings.Add(newString);
		}

		this.StringTemplate.SetActive(false);
				

	}
	
	// Update is called once per frame
	void Update()
    {
        
      
	}
}
