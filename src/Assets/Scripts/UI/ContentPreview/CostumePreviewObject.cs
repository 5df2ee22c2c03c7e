/*
 * Preview model that sets up its PlayerCostume once, then shows a costume by index.
 */
using UnityEngine;

public class CostumePreviewObject : ItemPreviewObject
{
	PlayerCostume costume;

	public override void Initialize()
    {
		costume = GetComponent<PlayerCostume>();
		costume.Setup();
	}

	public override void Skin(int index)
	{
		costume.SetCostume(index);
	}
}
