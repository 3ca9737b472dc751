/*
 * Keeps the unit labels of the safety parameters in step with the chosen unit set and the motor
 * type. Setting SelectedID picks a row of UnitList and then rewrites each parameter's UserUnit
 * through UpdateUserUnit. UpdateRawUnit separately sets each RawUnit from the motor type that the
 * parameter worker reports. Both walks catch any exception and only record its message, which
 * GetDebugMsg returns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ValvoRix.Models;

namespace ValvoRix
{
    public class SM_UnitWorker
    {
        #region [debugMsg]
        /// <summary>
        /// Holds only the latest failure message; nothing here clears it after a later update
        /// succeeds.
        /// </summary>
        private string debugMsg = "";
        public string GetDebugMsg()
        {
            // The type name is put in front, so a failed walk reads as
            // SM_UnitWorker::UpdateUserUnit() : followed by the exception text.
            return GetType().Name + debugMsg;
        }
        #endregion

        private SM_Para_Worker pParaWorker;
        private int _selectedID;

        public int SelectedID
        {
            get { return _selectedID; }
            set
            {
                // The value is stored before the update runs, so an index outside UnitList, such
                // as 3, is kept; the lookup error that follows is caught inside UpdateUserUnit.
                _selectedID = value;

                UpdateUserUnit();
            }
        }

        // 提供給外部表格可設定單位選項使用
        public List<UnitItem> UnitList = new List<UnitItem>
        {
            new UnitItem{ Pos_Unit = "mm",         Vel_Unit = "mm/s",       Acc_Unit = "mm/s^2",       Trq_Unit = "%"}, //linear
            new UnitItem{ Pos_Unit = "m",          Vel_Unit = "m/s",        Acc_Unit = "m/s^2",        Trq_Unit = "%"}, //linear
            new UnitItem{ Pos_Unit = "degree",     Vel_Unit = "degree/s",   Acc_Unit = "degree/s^2",   Trq_Unit = "%"}, //rotary
        };

        public SM_UnitWorker(SM_Para_Worker pParaWorker)
        {
            this.pParaWorker = pParaWorker;
        }

        public void UpdateUserUnit()
        {
            try
            {
                // 安全參數
                for (int paraGroupID = 0; paraGroupID < pParaWorker.SafeParaGroupList.Count; paraGroupID++)
                {
                    for (int paraID = 0; paraID < pParaWorker.SafeParaGroupList[paraGroupID]._paraModelList.Count; paraID++)
                    {
                        // DEFAULT parameters ignore the selected row and show their RotaryUnit;
                        // the others take the label for their UnitType, so a VEL parameter gets
                        // m/s when SelectedID is 1.
                        if (pParaWorker.SafeParaGroupList[paraGroupID]._paraModelList[paraID].UnitType == UnitType.DEFAULT)
                        {
                            pParaWorker.SafeParaGroupList[paraGroupID]._paraModelList[paraID].UserUnit = pParaWorker.SafeParaGroupList[paraGroupID]._paraModelList[paraID].RotaryUnit;
                        }
                        else
                        {
                            pParaWorker.SafeParaGroupList[paraGroupID]._paraModelList[paraID].UserUnit = GetSelectedUnit(pParaWorker.SafeParaGroupList[paraGroupID]._paraModelList[paraID].UnitType);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception ends the walk, so parameters before the failing one keep their new
                // unit and the rest keep their old one.
                debugMsg = "::UpdateUserUnit() : " + e.Message;
            }
        }

        public void UpdateRawUnit()
        {
            try
            {
                var motorType = MOTOR_TYPE.Rotary;
                // With no handler attached, the motor is treated as rotary.
                if (pParaWorker.GetMotorTypeEvent != null) motorType = pParaWorker.GetMotorTypeEvent();
                // 安全參數
                for (int paraGroupID = 0; paraGroupID < pParaWorker.SafeParaGroupList.Count; paraGroupID++)
                {
                    for (int paraID = 0; paraID < pParaWorker.SafeParaGroupList[paraGroupID]._paraModelList.Count; paraID++)
                    {
                        // Each parameter takes its raw unit from the motor type alone, whatever
                        // its UnitType.
                        if (motorType == MOTOR_TYPE.Linear)
                        {
                            pParaWorker.SafeParaGroupList[paraGroupID]._paraModelList[paraID].RawUnit = pParaWorker.SafeParaGroupList[paraGroupID]._paraModelList[paraID].LinearUnit;
                        }
                        else
                        {
                            pParaWorker.SafeParaGroupList[paraGroupID]._paraModelList[paraID].RawUnit = pParaWorker.SafeParaGroupList[paraGroupID]._paraModelList[paraID].RotaryUnit;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                debugMsg = "::UpdateRawUnit() : " + e.Message;
            }
        }

        public string GetSelectedUnit(UnitType type)
        {
            switch (type)
            {
                case UnitType.POS:  return UnitList[SelectedID].Pos_Unit;
                case UnitType.VEL:  return UnitList[SelectedID].Vel_Unit;
                case UnitType.ACC:  return UnitList[SelectedID].Acc_Unit;
                case UnitType.TRQ:  return UnitList[SelectedID].Trq_Unit;
            }
            // Types without a case here, DEFAULT among them, yield an empty string; an
            // out-of-range SelectedID throws from the list indexer instead.
            return String.Empty;
        }
    }
}
