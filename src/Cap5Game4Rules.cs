/*
 * Pure rules and geometry for a five-lane road game: a Score tracks progress toward a target plus
 * a streak, lane helpers turn four boundaries into five lane centres (optionally along slanted
 * lines at a given height), BuildRow generates one row of stars and obstacles, and Speed,
 * PerspectiveScale and SweptHit give motion, depth scaling and collision. Lane indices run 0 to 4.
 */
using System;
using System.Collections.Generic;

internal static class Cap5Game4Rules {
	internal sealed class Score {
		private readonly int target;
		internal float Count { get; private set; }
		internal int Streak { get; private set; }
		internal bool Complete { get { return Count >= target; } }
		/// <summary>
		/// Progress starts at a tenth of the target, e.g. 2 for a target of 20.
		/// </summary>
		internal Score(int target) { this.target = target; Count = target * 0.1f; }
		internal bool Pickup(int points) { Streak += points; return points == 3; }
		internal void Arrive(int points) { Count = Math.Min(target, Count + points); }
		/// <summary>
		/// Removes a fraction of the target and resets the streak; e.g. target 20 and loss 0.25
		/// take 5. Tiny remainders snap to zero, and true means progress reached zero.
		/// </summary>
		internal bool Hit(float progressLoss) { Streak = 0; Count = Math.Max(0, Count - target * progressLoss); if (Count < 0.0001f) Count = 0; return Count == 0f; }
	}
	internal static float[] LaneCenters(float[] boundaries) {
		float[] a = (float[])boundaries.Clone();
		Array.Sort(a);
		// Needs four boundaries. Inner lanes sit between neighbours and outer lanes extend by half
		// the adjacent gap, so {0,2,4,6} gives {-1,1,3,5,7}.
		return new float[] { a[0]-(a[1]-a[0])*0.5f, (a[0]+a[1])*0.5f, (a[1]+a[2])*0.5f, (a[2]+a[3])*0.5f, a[3]+(a[3]-a[2])*0.5f };
	}
	internal static int NextLane(int lane, int direction) { return Math.Max(0, Math.Min(4, lane + direction)); }
	internal static float LaneX(float contactX,float downwardSlope,float contactY,float y){ return contactX+downwardSlope*(contactY-y); }
	internal static float SideElementX(float desiredX,float innerSpriteOffset,float bottomEdge,float topEdge,bool left,float clearance){ float limit=left?Math.Min(bottomEdge,topEdge)-clearance:Math.Max(bottomEdge,topEdge)+clearance; return left?Math.Min(desiredX,limit-innerSpriteOffset):Math.Max(desiredX,limit-innerSpriteOffset); }
	internal static float[] LaneCentersAtHeight(float[] boundaries,float[] heights,float[] slopes,float y,float roadLeft,float roadRight,float roadBottom){
		float[] top=new float[boundaries.Length],bottom=new float[boundaries.Length];
		for(int i=0;i<top.Length;i++){top[i]=LaneX(boundaries[i],slopes[i],heights[i],y);bottom[i]=LaneX(boundaries[i],slopes[i],heights[i],roadBottom);}
		float[] centers=LaneCenters(top);Array.Sort(top);Array.Sort(bottom);
		// Outer centres sit beyond the outermost boundary at height y by half that outer lane's
		// width at the road bottom.
		centers[0]=top[0]-(bottom[0]-roadLeft)*0.5f;centers[4]=top[3]+(roadRight-bottom[3])*0.5f;return centers;
	}
	internal sealed class Row { internal int StarLane, StarCount, ExtraStarLane, ExtraStarCount; internal int[] ObstacleLanes; internal bool Bundle; }
	internal static Row BuildRow(Random random, int previousSafeLane, int row) {
		int star = NextLane(previousSafeLane, row == 0 ? 0 : random.Next(-1, 2));List<int> free = new List<int>();
		for (int lane = 0; lane < 5; lane++) if (lane != star) free.Add(lane);
		// Fisher-Yates shuffle. The first count lanes become obstacles, and the extra star comes
		// from the rest, so it never shares their lanes.
		for (int i = free.Count - 1; i > 0; i--) { int pick = random.Next(i + 1), value = free[i]; free[i] = free[pick]; free[pick] = value; }
		int count = row < 3 ? 1 : random.Next(1, 3);
		bool bundle = row >= 3 && row % 4 == 3;
		// Rows 3, 7, 11 and so on are bundle rows and, like rows 0 and 1, hold one star.
		int starCount = !bundle && row >= 2 && random.NextDouble() < 0.85 ? random.Next(3, 5) : 1;
		int extraLane = row >= 1 && random.NextDouble() < 0.75 ? free[count + random.Next(free.Count - count)] : -1;
		return new Row { StarLane = star, StarCount = starCount, Bundle = bundle, ExtraStarLane = extraLane, ExtraStarCount = extraLane >= 0 ? random.Next(3, 5) : 0, ObstacleLanes = free.GetRange(0, count).ToArray() };
	}
	/// <summary>
	/// E.g. range 2 to 6 at half the target gives 4, and full brake cuts that by 65% to 1.4.
	/// </summary>
	internal static float Speed(float minimum,float maximum,float stars,int target,float brake){float t=Math.Max(0,Math.Min(1,stars/target));return(minimum+(maximum-minimum)*t)*(1f-0.65f*Math.Max(0,Math.Min(1,brake)));}
	internal static float PerspectiveScale(float y,float farY,float nearY,float minimum){float t=Math.Max(0,Math.Min(1,(farY-y)/Math.Max(0.0001f,farY-nearY)));return minimum+(1-minimum)*t;}
	/// <summary>
	/// Slab test of the segment against a box centred on the origin, so coordinates are relative to
	/// the box. Entry and exit times narrow per axis within 0 to 1.
	/// </summary>
	internal static bool SweptHit(float fromX,float fromY,float toX,float toY,float halfWidth,float halfHeight){
		float enter=0,exit=1;
		return CrossAxis(fromX,toX-fromX,halfWidth,ref enter,ref exit)&&CrossAxis(fromY,toY-fromY,halfHeight,ref enter,ref exit);
	}
	private static bool CrossAxis(float start,float delta,float halfSize,ref float enter,ref float exit){
		if(Math.Abs(delta)<0.000001f)return Math.Abs(start)<=halfSize;
		float a=(-halfSize-start)/delta,b=(halfSize-start)/delta;
		enter=Math.Max(enter,Math.Min(a,b));exit=Math.Min(exit,Math.Max(a,b));
		return enter<=exit;
	}
}
