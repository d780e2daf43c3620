/*
 * Steps through pairings of members with culms using a cursor (CurrentCulm, CurrentMember), a move
 * counter capped by MaxMoves, and a culm-by-member matrix in which 1 marks a pair. find_next_state
 * asks the current culm's Check for candidate positions. It then either reports a candidate, or
 * advances the cursor with switch_to_next_culm and retries, or ends the episode. Every state it
 * returns is a two-number header followed by one entry per member, taken from Solutions through
 * Member.GetCulm. Neither the matrix nor Solutions is written by this class after construction, so
 * whatever fills them decides how the search ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pug.Utilities;

namespace Pug.Material_Circularity
{
    public class StructureEnv
    {
        public int MaxMoves { get; set; }

        public List<Culm> Culms { get; set; }
        public List<Member> Members { get; set; }

        public List<Solution> Solutions { get; set; }

        public int Move { get; set; }

        /// <summary>
        /// Indexed [culm, member]. It is sized in the constructor and stays all zero until entries
        /// are set.
        /// </summary>
        public int[,] MembersFound { get; set; }

        public int CurrentCulm { get; set; }

        public int CurrentMember { get; set; }
        /// <summary>
        /// Set to the start position of the chosen candidate whenever find_next_state reports one.
        /// </summary>
        public double TSplit { get; set; }

        public StructureEnv(List<Culm> culms, List<Member> members, int max_moves)
        {
            Culms = culms;
            Members = members;
            MaxMoves = max_moves;
            Solutions = new List<Solution>();
            MembersFound = new int[culms.Count, members.Count];
        }


        /// <summary>
        /// True when each member's column has a 1 in some culm row. With no members it returns true
        /// at once.
        /// </summary>
        private bool structure_complete()
        {
            //search matrix for uncolored elements
            for (int i = 0; i < Members.Count; i++)
            {
                bool found = false;
                for (int j = 0; j < Culms.Count; j++)
                {
                    if(MembersFound[j,i] == 1)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// The returned state is [member, culm, then for each member its culm ID+1 or 0]. For
        /// example, with three members where only member 1 sits on culm ID 2, and the cursor at
        /// CurrentMember 0 and CurrentCulm 1, the state is [0, 1, 0, 3, 0].
        /// </summary>
        public List<int> find_next_state(ref bool done, ref double reward)
        {
            List<int> new_state = new List<int>();
            // A complete structure ends the episode with a 0, 0 header.
            if (structure_complete())
            {
                new_state = extend_current_state(new List<int>() { 0, 0 });
                done = true;
                List<Culm> more_culms = Culms.Where(x => x.Available.Count > 0 && x.Length == x.Available[0].Length).ToList();
            }
            else
            {
                //check current culm for possible solutions
                List<KeyValuePair<int, double>> free_pos =  Culms[CurrentCulm].Check(Members[CurrentMember]);
                // Keys are read as start positions and values as diameters. Both lists keep the
                // same order, so an index in one matches the other.
                List<int> starts = free_pos.Select(x => x.Key).ToList();
                List<double> diameters = free_pos.Select(x => x.Value).ToList();
                //found solution for current culm
                if (starts.Count > 0 && Move < MaxMoves && MembersFound[CurrentCulm,CurrentMember] == 0)
                {
                    done = false;
                    // pass the outout to be write in the solution
                    TSplit = starts[diameters.IndexOf(diameters.Max())];
                    new_state = extend_current_state(new List<int>() { CurrentMember, CurrentCulm });
                }
                else if (Move < MaxMoves)
                {
                    // Each switch adds at least one to Move, so the recursion stops once Move
                    // reaches MaxMoves.
                    switch_to_next_culm();
                    new_state = find_next_state(ref done, ref reward);
                }
                else
                {
                    // The move limit was reached without a complete structure, so the episode ends
                    // with a 0, 0 header.
                    new_state = extend_current_state(new List<int>() { 0, 0 });
                    done = true;
                    int Aux = 0;
                    // Counts the members that have no marked culm, using the same test as
                    // structure_complete.
                    for (int i = 0; i < Members.Count; i++)
                    {
                        bool found = false;
                        for (int j = 0; j < Culms.Count; j++)
                        {
                            if (MembersFound[j, i] == 1)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            Aux++;
                        }
                    }
                }
            }
            return new_state;
        }

        /// <summary>
        /// From a marked pair it skips to the next unmarked member, one move per step, and restarts
        /// at culm 0. Otherwise it advances to the next culm, and past the last culm to the next member.
        /// </summary>
        public void switch_to_next_culm()
        {
            //already evaluated
            if (MembersFound[CurrentCulm, CurrentMember] == 1)
            {
                //next element with less importance
                while (MembersFound[CurrentCulm, CurrentMember % Members.Count] == 1)
                {                
                    CurrentMember = CurrentMember + 1;
                    Move = Move + 1;
                    if (Move >= MaxMoves)
                    {
                        return; 
                    }
                }
                CurrentMember = CurrentMember % Members.Count;
                CurrentCulm = 0;
            }
            else
            {
                //loop reaches end of the number of culms
                if (CurrentCulm == Culms.Count - 1)
                {
                    CurrentMember = (CurrentMember + 1) % Members.Count;
                }
                CurrentCulm = (CurrentCulm + 1) % Culms.Count;
                Move = Move + 1;
            }
        }

        /// <summary>
        /// Appends to the header list it receives and returns that same list, with one GetCulm
        /// value per member in Members order.
        /// </summary>
        private List<int> extend_current_state(List<int> current_state)
        {
            List<int> Aux = Members.Select(member => member.GetCulm(Solutions)).ToList() ;
            current_state.AddRange(Aux);
            return current_state;
        }


    }
}
