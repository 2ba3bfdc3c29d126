/*
 * Ranks nine animal indices into seven levels (4 and 5 share rank 4, 6 and 7 rank 5) and deals a
 * shuffled parade of seven distinct ranks that is solved only as ranks 0 to 6.
 */
using System;

internal static class Cap6Game1Rules {
	public static int Rank(int animalIndex){return animalIndex<4?animalIndex:(animalIndex<6?4:(animalIndex<8?5:6));}
	public static int[] BuildOrder(Random random){
		int[] order={0,1,2,3,random.Next(4,6),random.Next(6,8),8};
		for(int i=order.Length-1;i>0;i--){int j=random.Next(i+1),temporary=order[i];order[i]=order[j];order[j]=temporary;}
		// A deal that comes out sorted has its first two swapped, so it never starts solved.
		bool alreadyCorrect=true;for(int i=1;i<order.Length;i++)if(Rank(order[i-1])>=Rank(order[i]))alreadyCorrect=false;
		if(alreadyCorrect){int first=order[0];order[0]=order[1];order[1]=first;}return order;
	}
	public static bool IsOrdered(int[] ranks){if(ranks==null||ranks.Length!=7)return false;for(int i=0;i<ranks.Length;i++)if(ranks[i]!=i)return false;return true;}
}
