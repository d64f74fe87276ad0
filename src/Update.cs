/*
 * Declares a callback that receives the array of updated ladder programs.
 */
using TelvoTix;

public delegate void LadderUpdateAction(LadderProgram[] updatedLadder);
