/*
 * A challenge whose Mechanisms are searched for the password prompt.
 */
using System.Collections.Generic;

namespace Dratanor.Authentication.Model
{
    public class Challenge
    {
        public List<Mechanism> Mechanisms { get; set; }
    }
}
