/*
 * State of a path wizard: a uint route that grows by button ids and can step back one step, plus
 * user input stored under enum keys. Input can be read back raw, as typed collections, or as
 * single typed values with an optional default. The interface also has eight properties, Level1 to
 * Level8.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Norlania.BusinessLogic;

namespace ZenvaVex.Forms
{
    interface IPathWizardSession
    {
        uint Route { get; }

        void AddToRoute(uint buttonId);

        void WithdrawOneStep();
        
        void AddUserInput(uint buttonId, Enum key, Object value);

        void ChangeUserInput(Enum key, Object value);

        IEnumerable GetAllValues(Enum key);

        ICollection<TType> GetAllValuesTyped<TType>(Enum key);

        TType GetTypedValue<TType>(Enum key);

        TType GetTypedValue<TType>(Enum key, TType defaultValue);

        uint Level1 { get; }

        uint Level2 { get; }

        uint Level3 { get; }

        uint Level4 { get; }

        uint Level5 { get; }

        uint Level6 { get; }

        uint Level7 { get; }

        uint Level8 { get; }
    }
}
