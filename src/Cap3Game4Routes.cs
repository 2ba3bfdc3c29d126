/// <summary>
/// Generates random paths on a 5-by-6 grid whose cells are numbered row by row, and checks a
/// player's selection against one step of a path. Each route is a start cell plus
/// direction/step-count instructions. Build gets the instructions from Extend, a randomized
/// backtracking walk that marks visited cells so a path never crosses itself. Build rejects any
/// route identical to an earlier one. TryStep moves one cell without leaving the grid, and
/// TryDirection finds which direction links two neighbouring cells.
/// </summary>
internal static class Cap3Game4Routes
{
    internal const int Rows=5;
    internal const int Columns=6;
    internal struct Instruction
    {
        internal int Direction;
        internal int Steps;
        internal Instruction(int direction,int steps)
        {
            Direction=direction;
            Steps=steps;
        }
    }
    internal sealed class Route
    {
        internal int Start;
        internal System.Collections.Generic.List<Instruction> Instructions=new System.Collections.Generic.List<Instruction>();
    }
    internal static bool TryStep(int cell,int direction,out int next)
    {
        next=cell;
        if(cell<0||cell>=Rows*Columns||direction<0||direction>3)
            return false;
        int row=cell/Columns;
        int column=cell%Columns;
        // Directions are 0 right, 1 left, 2 up (row decreases) and 3 down.
        if(direction==0)
            column++;
        if(direction==1)
            column--;
        if(direction==2)
            row--;
        if(direction==3)
            row++;
        // For example, cell 5 is row 0, column 5; direction 0 gives column 6, so the step fails
        // and next stays 5.
        if(row<0||row>=Rows||column<0||column>=Columns)
            return false;
        next=row*Columns+column;
        return true;
    }
    internal static int Opposite(int direction)
    {
        // XOR with 1 pairs 0 with 1 and 2 with 3, matching TryStep's opposite moves.
        return direction^1;
    }
    internal static bool TryDirection(int cell,int destination,out int direction)
    {
        direction=0;
        while(direction<4)
        {
            int next;
            if(TryStep(cell,direction,out next)&&next==destination)
                return true;
            direction++;
        }
        // Reached when destination is not an orthogonal neighbour of cell.
        direction=-1;
        return false;
    }
    internal static bool IsCorrect(Instruction instruction,System.Collections.Generic.List<int> selected)
    {
        // The selection must have exactly Steps entries, all equal to Direction; Direction 2 with
        // Steps 3 needs [2,2,2].
        if(selected.Count!=instruction.Steps)
            return false;
        foreach(int value in selected)
            if(value!=instruction.Direction)
                return false;
        return true;
    }
    internal static Route[] Build(System.Random random,int count)
    {
        Route[] routes=new Route[count];
        System.Collections.Generic.HashSet<string> signatures=new System.Collections.Generic.HashSet<string>();
        for(int index=0;index<count;index++)
        {
            bool built=false;
            // Dead ends and duplicate routes are retried, up to 200 times per route, before
            // throwing.
            for(int attempt=0;attempt<200&&!built;attempt++)
            {
                Route route=new Route();
                route.Start=random.Next(Rows*Columns);
                bool[] visited=new bool[Rows*Columns];
                visited[route.Start]=true;
                // The upper bound is exclusive, so each route gets 4 or 5 instructions.
                int commandCount=random.Next(4,6);
                if(!Extend(route.Start,commandCount,-1,visited,route.Instructions,random))
                    continue;
                // The signature is start plus each instruction, such as "7:0,2:3,1", so identical
                // routes collide in the set.
                string signature=route.Start.ToString();
                foreach(Instruction instruction in route.Instructions)
                    signature+=":"+instruction.Direction+","+instruction.Steps;
                if(!signatures.Add(signature))
                    continue;
                routes[index]=route;
                built=true;
            }
            if(!built)
                throw new System.InvalidOperationException("Nu s-a putut construi traseul cap3game4.");
        }
        return routes;
    }
    private static bool Extend(int cell,int remaining,int previous,bool[] visited,System.Collections.Generic.List<Instruction> commands,System.Random random)
    {
        if(remaining==0)
            return true;
        // There are 12 choices, each encoding a direction (choice/3) and 1 to 3 steps
        // (choice%3+1). Choice 7 gives direction 2 with 2 steps. The shuffle below tries the
        // choices in random order.
        int options=4*3;
        int[] order=new int[options];
        for(int index=0;index<options;index++)
            order[index]=index;
        for(int index=options-1;index>0;index--)
        {
            int other=random.Next(index+1);
            int value=order[index];
            order[index]=order[other];
            order[other]=value;
        }
        foreach(int choice in order)
        {
            int direction=choice/3;
            int steps=choice%3+1;
            // Repeating the previous direction would merge two runs into one. Reversing is
            // rejected anyway, because its first cell is already visited.
            if(direction==previous)
                continue;
            System.Collections.Generic.List<int> cells=new System.Collections.Generic.List<int>(steps);
            int current=cell;
            for(int step=0;step<steps;step++)
            {
                int next;
                if(!TryStep(current,direction,out next)||visited[next])
                    break;
                cells.Add(next);
                current=next;
            }
            // The whole run must stay on the grid and touch only unvisited cells.
            if(cells.Count!=steps)
                continue;
            foreach(int next in cells)
                visited[next]=true;
            commands.Add(new Instruction(direction,steps));
            if(Extend(current,remaining-1,direction,visited,commands,random))
                return true;
            // Backtracking removes the instruction and clears its cells so the next choice starts
            // from the same state.
            commands.RemoveAt(commands.Count-1);
            foreach(int next in cells)
                visited[next]=false;
        }
        return false;
    }
}
