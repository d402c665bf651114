/*
 * Physical-activity card asset, always of type dynamique, with action points, cost and efficacite
 * from serialized fields.
 */
using UnityEngine;

public class PhysicalActivityCardDatas : CardDatas
{

    public int cout;
    public int pointsaction;
    
    public override TypesCarte Type()
    {
        return TypesCarte.dynamique;
    }

    public override int ActionPoints()
    {
        return pointsaction;
    }

    public int efficacite = 0;
}
