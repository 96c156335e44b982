/*
 * ScriptableObject asset holding per-platform cost budgets for four categories. AnalyseResults
 * turns measured costs into percentages of the PC budget and returns the category with the highest
 * percentage.
 */
using System.Collections.Generic;
using UnityEngine;

public class PerfAssessBudgets : ScriptableObject
{
    [System.Serializable]
    public class BudgetsData
    {
        public float Physics;
        public float Behaviour;
        public float AnimationAndPS;
        public float CPURender;
    }

    public BudgetsData PC;
    public BudgetsData Switch;
    public BudgetsData XBoxOne;
    public BudgetsData PS4;

    public enum PerfAssessFunction
    {
        Physics,
        Behaviour,
        AnimationAndPS,
        CPURender
    }

    public class AnalysisResults
    {
        public AnalysisResults( PerfAssessFunction function, float cost )
        {
            Function = function;
            Cost = cost;
        }

        public PerfAssessFunction Function;
        public float Cost;
    };

    public AnalysisResults AnalyseResults( float physics, float behaviour, float animationAndPS, float CPURender )
    {
        // Only the PC budget is read here, whatever the other platform fields hold.
        var budget = PC;

        // Example: physics 3 against a budget of 2 gives 1.5, stored as 150; a zero budget
        // produces infinity or NaN through float division.
        float physicsRatio = physics / budget.Physics;
        float behaviourRatio = behaviour / budget.Behaviour;
        float animationRatio = animationAndPS / budget.AnimationAndPS;
        float renderRatio = CPURender / budget.CPURender;

        var analysisResults = new List<AnalysisResults>();
        analysisResults.Add( new AnalysisResults( PerfAssessFunction.Physics, physicsRatio * 100.0f ) );
        analysisResults.Add( new AnalysisResults( PerfAssessFunction.Behaviour, behaviourRatio * 100.0f ) );
        analysisResults.Add( new AnalysisResults( PerfAssessFunction.AnimationAndPS, animationRatio * 100.0f ) );
        analysisResults.Add( new AnalysisResults( PerfAssessFunction.CPURender, renderRatio * 100.0f ) );
        // Sorts ascending by Cost, so the last element, returned below, holds the highest
        // percentage.
        analysisResults.Sort( (x,y)=>x.Cost>y.Cost?1:x.Cost<y.Cost?-1:0 );

        return analysisResults[analysisResults.Count-1];
    }
}
